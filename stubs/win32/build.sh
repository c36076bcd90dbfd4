#!/bin/sh
# Builds the Windows stand-in library (win32.c) and links it under each name Mono probes for.
set -e
cd "$(dirname "$0")"
mkdir -p lib
gcc -shared -fPIC -O2 -Wall -o lib/libwin32stub.so win32.c
for n in advapi32 Advapi32 kernel32 Kernel32 netapi32 Netapi32 mpr winspool.drv userenv Userenv \
         user32 User32 wtsapi32 Wtsapi32 shlwapi PELTAZODriver; do
    ln -sf libwin32stub.so "lib/lib$n.so"
done
