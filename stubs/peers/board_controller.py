#!/usr/bin/env python3
# Stand-in for the device's board controller on COM3 (backlight, watchdog, start-up): a peer on the far
# end of a pseudo-terminal. It appends each parcel it receives (LIGHT_n, start/pin/stop/reload, the
# starter's "KITL device", "PMT69M", "start") to LOGFILE, a line each; a bad checksum is marked.
# Usage: board_controller.py PTY LOGFILE
import sys
from framing import open_port, parcels

fd = open_port(sys.argv[1])
with open(sys.argv[2], 'a', encoding='utf-8') as log:
	for text, ok in parcels(fd):
		log.write(text + ('' if ok else '\t[checksum error]') + '\n')
		log.flush()
