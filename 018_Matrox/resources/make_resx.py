#!/usr/bin/env python3
"""Writes the .resx files of Sv2Updater (no .resx came with the code).

Strings: every key the Designer names (plus the keys the code asks for that the Designer lacks), in plain words made
from the key, with the %placeholders% the code replaces. Images and the icon: blank placeholders. PublicKey.MatroxPublic:
the public half of the package signing key (stubs/Sv2Board/package/signing-public.pem).
Run from 018_Matrox: python3 resources/make_resx.py
"""
import base64, io, os, re, struct, zlib

HERE = os.path.dirname(os.path.abspath(__file__))
ROOT = os.path.dirname(os.path.dirname(HERE))
CODE_DIRS = ['018_Matrox/src', '019_Utilities/src', '001_Matrox/src']

# Keys whose wording follows from how the code uses them.
TEXTS = {
    'Next': 'Update', 'Cancel': 'Cancel', 'Back': 'Back', 'Close': 'Close',
    'LabelSelected': '0 devices selected', 'SerialNumber': 'Serial number', 'Version': 'Version', 'Status': 'Status',
    'BusUpdaterTitle': 'Firmware Updater', 'ShowLog': 'Show log', 'HideLog': 'Hide log',
    'LabelSerialNumber': 'Serial number: ', 'LabelVersion': 'Version: ',
    'StatusSelectedDevices': '%number% device%plural% selected',
    'StatusUpdatingDevices': 'Updating %number% device%plural%',
    'PersistentLogLocation': 'Sv2Updater',
    'DetectingStatus': 'Detecting', 'UpdateRequiredStatus': 'Update required', 'UpdatedStatus': 'Up to date',
    'Unsupported': 'Unsupported', 'UnsupportedDeviceStatus': 'Unsupported device',
    'UpdateInProgressStatus': 'Update in progress', 'DeviceIdentifiedAs': 'Device identified as ',
    'SV2': 'SV2', 'Temperature': ' temperature', 'Unknown': 'Unknown',
    'WarnCloseDuringUpdate': 'An update is in progress. Closing now aborts it. Close anyway?',
    'ErrorInvalidPackage': 'The update package is invalid or its signature does not match.',
    'ErrorInvalidSystemDateTime': 'An update package is dated in the future: check the system date and time.',
    'ErrorExtractingZip': 'The update package could not be extracted.',
    'ErrorNetworkExecution': 'The updater cannot run from a network location.',
    'UpdateNotRequired': 'Update not required', 'UpdateRequired': 'Update required',
    'ComponentUpdateComplete': 'Updating "%name%" took %seconds% seconds to complete',
    'ComponentUpdateCompleteVersion': 'Updating "%name%" to version %version% took %seconds% seconds to complete',
    'MacAddressChanged': 'MAC address of %lan% changed to %address%',
    'ComponentRequiresUpdate': '%name% requires an update',
    'ComponentRequiresUpdateVersion': '%name% requires an update (installed version %version%)',
    'ComponentDoesNotRequireUpdate': '%name% is up to date',
    'ComponentDoesNotRequireUpdateVersion': '%name% is up to date (version %version%)',
    'FirmwareVersionUpdate': 'Firmware version %current% will be updated to %new%',
    'FirmwareVersionNoUpdate': 'Firmware version %current% is up to date',
    'UpdatingComponent': 'Updating %name%', 'ComponentUpdateFailed': 'Updating %name% failed',
    'CopyingUpdateFiles': 'Copying update files from %source% to %destination%',
    'MustRebootToUpdateComponent': 'The board must reboot to update %name%',
    'StartingUpdateProcess': 'Starting the update', 'FinalReboot': 'Update complete, rebooting the board',
    'MediaProcessorDetected': 'Media processor detected', 'MediaProcessorNotDetected': 'Media processor not detected',
}


def words(key):
    text = re.sub(r'(?<=[a-z0-9])(?=[A-Z])|(?<=[A-Z])(?=[A-Z][a-z])', ' ', key).replace('_', ' ')
    parts = text.split()
    return ' '.join([parts[0]] + [p if p.isupper() and len(p) > 1 else p.lower() for p in parts[1:]])


def placeholders():
    found = {}
    pattern = re.compile(r'GetResource(?:String)?\("(\w+)"\)((?:\.Replace\("%\w+%")?(?:[^;]*?))(?:;|\n)')
    for d in CODE_DIRS:
        for base, _, files in os.walk(os.path.join(ROOT, d)):
            for f in files:
                if f.endswith('.cs'):
                    src = open(os.path.join(base, f), encoding='utf-8', errors='replace').read()
                    for m in pattern.finditer(src):
                        names = re.findall(r'\.Replace\("(%\w+%)"', m.group(2))
                        lst = found.setdefault(m.group(1), [])
                        lst += [n for n in names if n not in lst]
    return found


def designer_keys(path):
    src = open(path, encoding='utf-8').read()
    return re.findall(r'internal static ([\w.]+(?:\[\])?) (\w+) \{', src)


def png(width=16, height=16):
    raw = b''.join(b'\x00' + b'\xff\xff\xff\x00' * width for _ in range(height))
    def chunk(kind, data):
        return struct.pack('>I', len(data)) + kind + data + struct.pack('>I', zlib.crc32(kind + data) & 0xffffffff)
    return b'\x89PNG\r\n\x1a\n' + chunk(b'IHDR', struct.pack('>IIBBBBB', width, height, 8, 6, 0, 0, 0)) + \
        chunk(b'IDAT', zlib.compress(raw)) + chunk(b'IEND', b'')


def ico(size=16):
    # Classic icon entry (BITMAPINFOHEADER + 32-bit colours + AND mask), which every icon reader takes.
    colours = b'\xff\xff\xff\x00' * size * size
    mask = b'\x00' * (4 * size)
    dib = struct.pack('<IiiHHIIiiII', 40, size, size * 2, 1, 32, 0, len(colours) + len(mask), 0, 0, 0, 0) + colours + mask
    return struct.pack('<HHH', 0, 1, 1) + struct.pack('<BBBBHHII', size, size, 0, 0, 1, 32, len(dib), 22) + dib


HEADER = '''<?xml version="1.0" encoding="utf-8"?>
<root>
  <resheader name="resmimetype"><value>text/microsoft-resx</value></resheader>
  <resheader name="version"><value>2.0</value></resheader>
  <resheader name="reader"><value>System.Resources.ResXResourceReader, System.Windows.Forms, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089</value></resheader>
  <resheader name="writer"><value>System.Resources.ResXResourceWriter, System.Windows.Forms, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089</value></resheader>
'''
TYPES = {
    'System.Drawing.Bitmap': 'System.Drawing.Bitmap, System.Drawing, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a',
    'System.Drawing.Icon': 'System.Drawing.Icon, System.Drawing, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a',
    'byte[]': 'System.Byte[], mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089',
}


def esc(s):
    return s.replace('&', '&amp;').replace('<', '&lt;').replace('>', '&gt;')


def binary(name, kind, data):
    b64 = base64.b64encode(data).decode()
    lines = '\n        '.join(b64[i:i + 80] for i in range(0, len(b64), 80))
    # A byte[] entry is its base64 text; images carry the bytes their type reads (bytearray mimetype).
    typed = ' type="%s"' % TYPES[kind]
    mime = '' if kind == 'byte[]' else ' mimetype="application/x-microsoft.net.object.bytearray.base64"'
    return ('  <data name="%s"%s%s>\n'
            '    <value>\n        %s\n    </value>\n  </data>\n') % (name, typed, mime, lines)


def write(path, entries):
    with open(path, 'w', encoding='utf-8', newline='\n') as out:
        out.write(HEADER)
        for e in entries:
            out.write(e)
        out.write('</root>\n')


def strings_resx(designer, out, extra=()):
    holders = placeholders()
    entries = []
    keys = designer_keys(designer) + [('string', k) for k in extra]
    for kind, key in keys:
        if kind == 'string':
            text = TEXTS.get(key)
            if text is None:
                text = words(key)
                missing = [h for h in holders.get(key, []) if h not in text]
                if missing:
                    text += ': ' + ' '.join(missing)
            entries.append('  <data name="%s" xml:space="preserve"><value>%s</value></data>\n' % (key, esc(text)))
        elif kind == 'System.Drawing.Bitmap':
            entries.append(binary(key, kind, png()))
        elif kind == 'System.Drawing.Icon':
            entries.append(binary(key, kind, ico()))
    write(out, entries)


if __name__ == '__main__':
    strings_resx(os.path.join(ROOT, '018_Matrox/src/Sv2Updater/Properties/Resources.Designer.cs'),
                 os.path.join(HERE, 'Sv2Updater.Properties.Resources.resx'), extra=('HideLog', 'LabelSelected'))
    strings_resx(os.path.join(ROOT, '005_MatroxProperties/src/Resources.Designer.cs'),
                 os.path.join(HERE, 'Matrox.Properties.Resources.resx'))
    write(os.path.join(HERE, 'Sv2Updater.FirmwareUpdaterUI.resx'), [binary('$this.Icon', 'System.Drawing.Icon', ico())])
    pem = open(os.path.join(ROOT, 'stubs/Sv2Board/package/signing-public.pem')).read().split('\n')
    key = base64.b64decode(''.join(l for l in pem if l and not l.startswith('-----')))
    write(os.path.join(HERE, 'Sv2Updater.Properties.PublicKey.resx'), [binary('MatroxPublic', 'byte[]', key)])
