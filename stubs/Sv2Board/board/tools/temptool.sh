#!/bin/bash
# Stand-in board: prints the board's temperature sensors.
cat "$SV2_ROOT/etc/device/temperatures"
