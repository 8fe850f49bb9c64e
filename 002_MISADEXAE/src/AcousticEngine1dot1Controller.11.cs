using MISADEX.CR.CPL;

namespace MISADEX.AE
{
    public partial class AcousticEngine1dot1Controller : ControllerBase
    {
    }
}
