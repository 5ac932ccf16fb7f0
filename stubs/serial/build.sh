#!/bin/sh
# Builds the pty shim (stand-in help for the serial driver) into ../out/libserialshim.so.
cd "$(dirname "$0")" && mkdir -p ../out && gcc -shared -fPIC -O2 -o ../out/libserialshim.so serialshim.c -ldl
