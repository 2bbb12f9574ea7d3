#!/usr/bin/env python3
# Stand-in for a MODBUS RTU slave (an external module on the recorder's oCOM): a peer on the far end of
# a pseudo-terminal. It keeps discrete inputs, coils, holding and input registers (0 until set) and
# answers the functions the recorder uses: 02, 03, 04, 05, 10 (others: exception 01).
# Usage: modbus_slave.py PTY [ADDR [h:REG=VAL | i:REG=VAL | d:BIT=VAL | c:BIT=VAL ...]]
import os, sys
from framing import open_port, rtu_frames, rtu

addr = int(sys.argv[2]) if len(sys.argv) > 2 else 1
tables = {'h': {}, 'i': {}, 'd': {}, 'c': {}}
for a in sys.argv[3:]:
	t, kv = a.split(':')
	k, v = kv.split('=')
	tables[t][int(k)] = int(v)

def answer(q):
	f = q[1]
	start, count = q[2] << 8 | q[3], q[4] << 8 | q[5]
	if f == 2:
		bits = bytearray((count + 7) // 8)
		for k in range(count):
			if tables['d'].get(start + k):
				bits[k // 8] |= 1 << (k % 8)
		return bytes([addr, f, len(bits)]) + bits
	if f in (3, 4):
		t = tables['h' if f == 3 else 'i']
		data = b''.join(t.get(start + k, 0).to_bytes(2, 'big') for k in range(count))
		return bytes([addr, f, len(data)]) + data
	if f == 5:
		tables['c'][start] = 1 if count == 0xFF00 else 0
		return bytes(q[:6])
	if f == 0x10:
		for k in range(count):
			tables['h'][start + k] = q[7 + 2 * k] << 8 | q[8 + 2 * k]
		return bytes(q[:6])
	return bytes([addr, f | 0x80, 1])

fd = open_port(sys.argv[1])
for q in rtu_frames(fd):
	if len(q) >= 6 and q[0] == addr:
		os.write(fd, rtu(answer(q)))
