#!/usr/bin/env python3
# Stand-in for an I/O module on the recorder's internal bus (COM, ASCII protocol of COM_port): a peer on
# the far end of a pseudo-terminal. To requests for its address it answers "!ADDR;...;":
#   ":ADDR;0;"            its type (decimal)
#   ":ADDR;37;ID;"        the hex value it keeps under ID; ID 010001 (ADC poll) gives every channel as
#                         state (2 hex) + float (8 hex, high byte first); unknown ID: "$7"
#   ":ADDR;38;ID;HEX;"    keeps HEX under ID, "$0"
#   ":ADDR;198;"          its version
# Usage: io_module.py PTY [ADDR [TYPE [CH_VALUE ...]]] [-- ADDR [TYPE [CH_VALUE ...]]] ...
#   (defaults: 1, 37, two channels 0.0; each "--" adds one more module on the same bus)
import os, struct, sys
from framing import open_port, parcels, frame

modules = {}
for g in ' '.join(sys.argv[2:]).split('--'):
	g = g.split()
	# 01/02: groups of 8 inputs and of 8 relays (probe of a type 38 board); 000010: input mask
	modules[g[0] if g else '1'] = (int(g[1]) if len(g) > 1 else 37, [float(v) for v in g[2:]] or [0.0, 0.0],
		{'01': '01', '02': '01', '000010': '00'})

def answer(mtype, channels, params, f):
	if f[0] == '0':
		return str(mtype)
	if f[0] == '198':
		return '1.0'
	if f[0] == '37' and len(f) > 1:
		if f[1] == '010001' and f[1] not in params:
			return ''.join('00' + struct.pack('>f', v).hex().upper() for v in channels)
		return params.get(f[1], '$7')
	if f[0] == '38' and len(f) > 2:
		params[f[1]] = f[2]
		return '$0'
	return '$1'

fd = open_port(sys.argv[1])
for text, ok in parcels(fd):
	if not ok or not text.startswith(':') or not text.endswith(';'):
		continue
	f = text[1:-1].split(';')
	if f[0] not in modules or len(f) < 2:
		continue
	os.write(fd, frame('!%s;%s;' % (f[0], answer(*modules[f[0]], f[1:]))))
