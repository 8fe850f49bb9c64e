#!/bin/bash
# Stand-in board: installs a firmware image: keeps it in /rw/firmware and records the version it declares.
image="$1"
version=$(sed -n 's/^VERSION=//p' "$image" | head -1)
[ -n "$version" ] || { echo "fwinstall: $image declares no version" >&2; exit 1; }
cp "$image" "$SV2_ROOT/rw/firmware/image" && echo "$version" > "$SV2_ROOT/rw/firmware/version"
