#!/usr/bin/env python3
"""Stand-in for a Yaesu FT-857D transceiver (a device: a plain stand-in, not the radio).

Usage: python3 stubs/ft857d.py CATPATH CWPATH
Makes two pseudo-terminals and links them at CATPATH (CAT) and CWPATH (CW key port).
Keeps VFO A and B (frequency bytes, mode byte), the VFO in use, split and PTT; reads the
5-byte CAT blocks and prints one line for each; answers 00 00 00 00 03 with the frequency
and mode of the VFO in use. The CW port is only there to be opened: its key line shows in
the serial-line stand-in's DTR log (stubs/serial_lines.c)."""
import os
import sys
import tty

MODES = {0x00: 'LSB', 0x01: 'USB', 0x02: 'CW', 0x04: 'AM', 0x08: 'FM'}


def pty_at(path):
    master, slave = os.openpty()
    tty.setraw(slave)
    if os.path.lexists(path):
        os.remove(path)
    os.symlink(os.ttyname(slave), path)
    return master, slave  # the slave stays open here, so the port can be closed and opened again


def mhz(data):
    digits = data.hex()  # four BCD bytes, tens of Hz: 01 40 74 00 is 14.07400 MHz
    return '%d.%s MHz' % (int(digits[:3]), digits[3:])


sys.stdout.reconfigure(line_buffering=True)
cat = pty_at(sys.argv[1])[0]
cw = pty_at(sys.argv[2])
vfo = {'A': [bytes(4), 0x00], 'B': [bytes(4), 0x00]}
use, split, ptt = 'A', False, False
print('FT-857D stand-in: CAT at %s, CW key at %s' % (sys.argv[1], sys.argv[2]))
block = b''
while True:
    block += os.read(cat, 5 - len(block))
    if len(block) < 5:
        continue
    data, op, block = block[:4], block[4], b''
    if op == 0x01:
        vfo[use][0] = data
        print('VFO %s: set frequency %s' % (use, mhz(data)))
    elif op == 0x07:
        vfo[use][1] = data[0]
        print('VFO %s: mode %s' % (use, MODES.get(data[0], '%02X' % data[0])))
    elif op == 0x81:
        use = 'B' if use == 'A' else 'A'
        print('VFO %s' % use)
    elif op in (0x02, 0x82):
        split = op == 0x02
        print('split %s' % ('on' if split else 'off'))
    elif op in (0x08, 0x88):
        ptt = op == 0x08
        print('PTT %s' % ('on' if ptt else 'off'))
    elif op == 0x03:
        os.write(cat, vfo[use][0] + bytes([vfo[use][1]]))
        print('read: VFO %s %s %s' % (use, mhz(vfo[use][0]), MODES.get(vfo[use][1], '%02X' % vfo[use][1])))
    else:
        print('unknown block %s' % (data + bytes([op])).hex(' '))
