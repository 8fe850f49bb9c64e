/*
 * Checks that a LayoutInfo survives a ServiceStack.Text JSON round trip through a temporary file.
 * It also checks that Clone and the TextOverlayInfo copy constructor produce copies that are
 * independent of their source. Only the first test writes the file; the others work in memory, and
 * Dispose still deletes the path, which File.Delete allows when no file exists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using NorreTra.Common;
using ServiceStack.Text;
using Xunit;

namespace NorreTra.Tests
{
    /// <summary>
    /// A layout is kept on disk as the JSON ServiceStack.Text makes of LayoutInfo (the
    /// controller's database); the commands read and change it through WindowInfo.
    /// </summary>
    public class LayoutStorageTests : IDisposable
    {
        /// <summary>
        /// A fresh GUID per test instance keeps parallel tests from writing the same layout file.
        /// </summary>
        private readonly string file = Path.Combine(Path.GetTempPath(), "layout-" + Guid.NewGuid().ToString("N") + ".Layout");

        public void Dispose()
        {
            File.Delete(file);
        }

        [Fact]
        public void LayoutSavedToDiskReadsBackWithItsWindows()
        {
            var layout = new LayoutInfo { Name = "Wall1" };
            var window = new WindowInfo
            {
                Caption = "Camera",
                Source = "Input1",
                Location = new Point<int>(10, 20),
                Size = new Size(640, 360),
                Alpha = 128,
                ZIndex = 2,
            };
            // The window carries one overlay and one schedule item, so the round trip must keep
            // nested lists as well as flat fields.
            window.TextOverlayInfoList.Add(new TextOverlayInfo());
            // A WindowReference built from a caption string is expected to come back typed as
            // Caption with that caption.
            window.WindowScheduleItems.Add(new BaseScheduleItem { WindowReference = new WindowReference("Camera") });
            layout.Windows.Add(window);

            File.WriteAllText(file, JsonSerializer.SerializeToString(layout));
            string json = File.ReadAllText(file);
            LayoutInfo read = JsonSerializer.DeserializeFromString<LayoutInfo>(json);

            // The Has flags only say what a change carries: they are not stored.
            Assert.DoesNotContain("HasCaption", json);
            WindowInfo w = Assert.Single(read.Windows);
            Assert.Equal("Wall1", read.Name);
            Assert.Equal("Camera", w.Caption);
            Assert.Equal("Input1", w.Source);
            Assert.Equal(10, w.Location.X);
            Assert.Equal(20, w.Location.Y);
            Assert.Equal(640, w.Size.Width);
            Assert.Equal(128, w.Alpha);
            Assert.Equal(2, w.ZIndex);
            // UniqueID is assigned when the WindowInfo is created; it must be stored, or the read
            // window would get a new one.
            Assert.Equal(window.UniqueID, w.UniqueID);
            // HasTextOverlayInfo is not in the JSON; it holds after reading because the overlay
            // list came back with one entry.
            Assert.True(w.HasTextOverlayInfo);
            // A window saved without a source region reads back with none.
            Assert.Null(w.Region);
            Assert.False(w.HasRegion);
            WindowReference reference = Assert.Single(w.WindowScheduleItems).WindowReference;
            Assert.Equal(WindowReferenceType.Caption, reference.Type);
            Assert.Equal("Camera", reference.Caption);
        }

        [Fact]
        public void ClonedLayoutIsChangedWithoutTouchingTheStoredOne()
        {
            var layout = new LayoutInfo { Name = "Wall1" };
            layout.Windows.Add(new WindowInfo { Location = new Point<int>(1, 2), Region = new Rectangle(0, 0, 100, 100) });

            // Clone must copy the windows and their Location and Region objects too; a shallow
            // copy would make the edits below show up in the original.
            var copy = (LayoutInfo)layout.Clone();
            copy.Windows[0].Location.X = 50;
            copy.Windows[0].Region.Right = 10;

            Assert.Equal(1, layout.Windows[0].Location.X);
            Assert.Equal(100, layout.Windows[0].Region.Right);
        }

        [Fact]
        public void ClonedLayoutDateTimeOverlayIsChangedWithoutTouchingTheStoredOne()
        {
            // DateTimeOverlayInfo is made with its defaults, a FontSize of 14 and an imageSize
            // width of 0, which the asserts compare against.
            var layout = new LayoutInfo { Name = "Wall1", DateTimeOverlayInfo = new DateTimeOverlayInfo() };

            var copy = (LayoutInfo)layout.Clone();
            copy.DateTimeOverlayInfo.FontSize = 30;
            copy.DateTimeOverlayInfo.imageSize.Width = 200;

            // The original keeps 14 and 0, so Clone also copied the date-time overlay and its
            // imageSize rather than sharing them.
            Assert.Equal(14, layout.DateTimeOverlayInfo.FontSize);
            Assert.Equal(0, layout.DateTimeOverlayInfo.imageSize.Width);
        }

        [Fact]
        public void CopiedTextOverlayKeepsItsBlinking()
        {
            var overlay = new TextOverlayInfo { Message = "Hello", Blinking = new Point<int>(500, 250) };

            // The copy constructor must carry Blinking over; HasBlinking is expected to follow
            // from the copied value.
            var copy = new TextOverlayInfo(overlay);

            Assert.True(copy.HasBlinking);
            Assert.Equal(500, copy.Blinking.X);
            Assert.Equal(250, copy.Blinking.Y);
        }
    }
}
