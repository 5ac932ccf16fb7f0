#!/bin/sh
# Builds the SetupAPI / CfgMgr32 stand-in (one source, two libraries) into ../out.
cd "$(dirname "$0")" && mkdir -p ../out &&
gcc -shared -fPIC -O2 -Wall -pthread -o ../out/libsetupapi.so setupapi.c &&
gcc -shared -fPIC -O2 -Wall -pthread -o ../out/libcfgmgr32.so setupapi.c
