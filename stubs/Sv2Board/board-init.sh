#!/bin/bash
# Stand-in board (see UpdateClient.c): makes one board folder from the template beside this script.
# Usage: board-init.sh <board folder> <board number> <PCB number> <installed firmware version>
set -e
dir="$1"; number="$2"; pcb="$3"; version="$4"
here="$(cd "$(dirname "$0")" && pwd)"
root="$dir/root"
mkdir -p "$root"
cp -R "$here/board/." "$root/"
cd "$root"
mkdir -p dev etc/device proc rw/boot rw/firmware tmp/tools tmp/firmwareupdate usr/bin var/log
mv tools/* tmp/tools/ && rmdir tools
chmod +x sbin/* tmp/tools/*
ln -sfn sbin bin
ln -sf /dev/null dev/null
ln -sf /bin/chmod bin/chmod
ln -sf /usr/bin/md5sum usr/bin/md5sum
: > dev/mmcblk0; : > dev/mmcblk0p1; : > dev/mmcblk0p2; : > dev/mmcblk0p3
serial=$(printf 'SV2SB%04d' "$number")
echo "$serial" > etc/device/serial
cat > etc/device/board.conf <<CONF
ProductName: SV2 Encoder
SerialNumber: $serial
PcbNumber: $pcb
SubSystemId: 55$(printf '%02d' "$number")
CONF
printf "GPU#0-FPGA SLOT0_1:%d 'C\nGPU#0-SYS_AMBIENT_TEMP:%d 'C\n" $((48 + number)) $((38 + number)) > etc/device/temperatures
echo "PRODUCTNAME=SV2 Encoder" > etc/device/info1.gg
printf 'FIRMWARE=%s\nHARDWAREVERSION=1\n' "$version" > rw/firmware/info3.gg
echo "$version" > rw/firmware/version
echo 1 > rw/firmware/hardwareversion
echo "console=ttyS0,115200 root=/dev/mmcblk0p1 rootfstype=ext4 rootwait" > proc/cmdline
printf '/dev/mmcblk0p1 on / type ext4 (rw,relatime)\n/dev/mmcblk0p2 on /rw type ext4 (rw,relatime)\n' > etc/mtab
