#!/bin/sh
# Runs the Utilities.Device example (build it first) in network and mount namespaces of its own (as
# root): eth0 is a new interface there (a veth pair eth0/eth1), BusyBox's ping is seen at /bin/ping,
# the connmanctl and timedatectl stand-ins are first on PATH and keep their settings in a temporary
# folder, and NOTIFY_SOCKET/WATCHDOG_USEC name the notify socket the example listens on.
cd "$(dirname "$0")" || exit 1
stubs=$(cd ../../stubs && pwd)
exec unshare --net --mount sh -e -c '
  ip link set lo up
  ip link add eth0 type veth peer name eth1
  ip link set eth0 up
  ip link set eth1 up
  export TMPDIR=$(mktemp -d)
  trap "rm -rf $TMPDIR" EXIT
  mkdir "$TMPDIR/bin"
  ln -s "$(command -v busybox)" "$TMPDIR/bin/ping"
  mount -t overlay overlay -o lowerdir="$TMPDIR/bin:/bin" /bin
  export PATH="$0/connmanctl:$0/timedatectl:$PATH"
  export CONNMANCTL_HOME=$TMPDIR/connman TIMEDATECTL_HOME=$TMPDIR/timedate
  export NOTIFY_SOCKET=$TMPDIR/notify WATCHDOG_USEC=200000
  mono bin/Debug/Utilities.Device.Example.exe
' "$stubs"
