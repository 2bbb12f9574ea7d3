# Stand-in helper of the device peers (board controller, I/O module, MODBUS slave): the byte framing
# that SELVETIX.COM_port defines. ASCII parcel: its text (Windows-1251), the 8-bit sum of the text's
# bytes as two hex digits, CR. MODBUS RTU frame: its bytes and CRC16 low byte first.
import os, sys, time

def open_port(path):
	fd = os.open(path, os.O_RDWR | os.O_NOCTTY)
	print('ready', flush=True)
	return fd

def checksum(b):
	return sum(b) & 0xFF

def frame(text):
	b = text.encode('cp1251')
	return b + b'%02X\r' % checksum(b)

def parcels(fd):
	"""Yields (text, checksum_ok) for each parcel read from fd."""
	buf = b''
	while True:
		try:
			d = os.read(fd, 512)
		except OSError:
			return
		if not d:
			return
		buf += d
		while b'\r' in buf:
			p, buf = buf.split(b'\r', 1)
			yield p[:-2].decode('cp1251', 'replace'), len(p) >= 2 and p[-2:].upper() == b'%02X' % checksum(p[:-2])

def crc16(b):
	crc = 0xFFFF
	for x in b:
		crc ^= x
		for _ in range(8):
			crc = (crc >> 1) ^ 0xA001 if crc & 1 else crc >> 1
	return crc

def rtu_frames(fd, gap=0.05):
	"""Yields each MODBUS RTU frame (without CRC) whose CRC is right; a pause longer than gap starts a new frame."""
	buf, last = b'', 0.0
	while True:
		try:
			d = os.read(fd, 512)
		except OSError:
			return
		if not d:
			return
		now = time.monotonic()
		if now - last > gap:
			buf = b''
		buf, last = buf + d, now
		if len(buf) > 3 and crc16(buf[:-2]) == buf[-2] | buf[-1] << 8:
			yield buf[:-2]
			buf = b''

def rtu(b):
	c = crc16(b)
	return bytes(b) + bytes([c & 0xFF, c >> 8])
