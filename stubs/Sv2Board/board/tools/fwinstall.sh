#!/bin/bash
# Stand-in board: installs a firmware image: keeps it in /rw/firmware and records the version it declares.
# Writing the flash takes SV2_BOARD_FLASH_SECONDS (default 1).
image="$1"
version=$(sed -n 's/^VERSION=//p' "$image" | head -1)
[ -n "$version" ] || { echo "fwinstall: $image declares no version" >&2; exit 1; }
sleep "${SV2_BOARD_FLASH_SECONDS:-1}"
cp "$image" "$SV2_ROOT/rw/firmware/image" && echo "$version" > "$SV2_ROOT/rw/firmware/version"
