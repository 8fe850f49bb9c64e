#!/bin/bash
# Stand-in board: prints the board's identity.
cat "$SV2_ROOT/etc/device/board.conf"
