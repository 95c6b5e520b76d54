#!/usr/bin/env python3
"""Stand-in for the serial barcode scanner (a device): a pseudo-terminal whose port it prints for configScanner.xml,
and each code typed on its input is sent there with a scanner's line ending (CR LF). Mono's SerialPort cannot open a
pty by itself; the redirector runs with the LD_PRELOAD library that this script builds and prints (modemlines.c)."""
import os, subprocess, sys

here = os.path.dirname(os.path.abspath(__file__))
lib = os.path.join(here, "libmodemlines.so")
if not os.path.exists(lib):
    subprocess.run(["gcc", "-shared", "-fPIC", "-o", lib, os.path.join(here, "modemlines.c"), "-ldl"], check=True)

master, slave = os.openpty()
print("port " + os.ttyname(slave), flush=True)
print("LD_PRELOAD=" + lib, flush=True)
for line in sys.stdin:
    code = line.rstrip("\r\n")
    if code.strip():
        os.write(master, (code + "\r\n").encode())
        print("scanned " + code, flush=True)
