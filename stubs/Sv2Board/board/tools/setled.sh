#!/bin/bash
# Stand-in board: records the LED state asked for.
echo "$*" > "$SV2_ROOT/tmp/led"
