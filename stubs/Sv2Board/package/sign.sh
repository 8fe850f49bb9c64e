#!/bin/bash
# Writes Sv2Firmware.xml (size and MD5 of the image filled in) and signs it (SHA-256 with RSA) with this
# project's package key, whose public half is the updater's PublicKey.MatroxPublic resource.
set -e
cd "$(dirname "$0")"
image=sv2-firmware-2.00.00.010.img
sed -e "s/@SIZE@/$(stat -c %s $image)/" -e "s/@MD5@/$(md5sum $image | cut -d' ' -f1)/" Sv2Firmware.xml.in > Sv2Firmware.xml
openssl dgst -sha256 -sign signing-key.pem -out Sv2Firmware.xml.sig Sv2Firmware.xml
