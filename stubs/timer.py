#!/usr/bin/env python3
# Stands in for the serial timer device (and for a serial barcode scanner) that Timing reads
# through System.IO.Ports. It makes a pseudo-terminal, links it to a name that
# Mono's SerialPort.GetPortNames() lists (/dev/ttyS* or /dev/ttyUSB*; default /dev/ttyUSB0), and
# writes one record per line of its input:
#   start | finish | split1 | split2 [HH:MM:SS.mmm]   T record 01-04 (time of day, default now)
#   undo start | undo finish                          T- record 01 / 02
#   A <ms> | B <ms>                                   start / finish eye on the device's clock
#   full <seconds>                                    ?<milliseconds, digits reversed>
#   x0e <seconds>                                     \x0E 1 <seconds>
#   scan <code>                                       the code alone, no CR/LF (barcode scanner)
#   anything else                                     sent as it is, ended with CR
# At the end of its input it keeps the port until interrupted (Ctrl-C or kill), then removes the link.
# Mono opens a port with modem-control calls that a pseudo-terminal refuses, so Timing must run
# with the ptymodem.c shim, which this script builds; it prints the LD_PRELOAD line to use.
# Usage: python3 stubs/timer.py [/dev/ttyUSB0]
import datetime
import os
import signal
import subprocess
import sys
import time
import tty

here = os.path.dirname(os.path.abspath(__file__))
link = sys.argv[1] if len(sys.argv) > 1 else "/dev/ttyUSB0"
shim = "/tmp/ptymodem.so"
if not os.path.exists(shim):
    subprocess.run(["gcc", "-shared", "-fPIC", "-o", shim, os.path.join(here, "ptymodem.c"), "-ldl"], check=True)

master, slave = os.openpty()
tty.setraw(slave)
if os.path.islink(link):
    os.remove(link)
os.symlink(os.ttyname(slave), link)


def stop(signum, frame):
    raise KeyboardInterrupt


signal.signal(signal.SIGINT, stop)
signal.signal(signal.SIGTERM, stop)
print("Timer on " + link + "; start Timing with LD_PRELOAD=" + shim, file=sys.stderr, flush=True)


def now():
    return datetime.datetime.now().strftime("%H:%M:%S.%f")[:12]


def record(line):
    words = line.split()
    kinds = {"start": "01", "finish": "02", "split1": "03", "split2": "04"}
    if words[0] in kinds:
        return "T 0001      " + kinds[words[0]] + " " + (words[1] if len(words) > 1 else now()) + "\r"
    if words[0] == "undo" and len(words) > 1 and words[1] in ("start", "finish"):
        return "T-0001      " + kinds[words[1]] + " " + now() + "\r"
    if words[0] in ("A", "B") and len(words) > 1:
        return words[0] + words[1] + "\r"
    if words[0] == "full":
        return "?" + str(round(float(words[1]) * 1000))[::-1] + "\r"
    if words[0] == "x0e":
        return "\x0e 1 " + words[1] + "\r"
    if words[0] == "scan":
        return line.split(None, 1)[1]
    return line + "\r"


try:
    for line in sys.stdin:
        if line.strip():
            os.write(master, record(line.strip()).encode("latin-1"))
    while True:
        time.sleep(3600)
except KeyboardInterrupt:
    pass
finally:
    os.remove(link)
