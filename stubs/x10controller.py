#!/usr/bin/env python3
"""Stand-in for the X10 controller, a serial device that is not rebuilt here.

It offers a pseudo-terminal as the serial port, linked under the name given (COM4 in the
program's folder), answers START_BIT 0x02 with ACK 0x06 + CR, takes each command
(0x63 house unit function repeat) and reports it back as COMMAND_RECEIVED 0x58 + house + unit +
function + CR, and sends each line of hex bytes typed on standard input as it is
(e.g. "78 46 41 47 0D": another sender switched every module of house A off).

Usage: x10controller.py LINK [PROGRAM ARGS...]
With a program it runs it and stops when the program ends; without, it stops at the end of input.
"""
import os
import pty
import subprocess
import sys
import threading
import tty

START_BIT, ACK, CR, START_COMMAND, COMMAND_RECEIVED = 0x02, 0x06, 0x0D, 0x63, 0x58


def hexes(data):
    return " ".join("%02X" % b for b in data)


def serve(master):
    pending = b""
    while True:
        pending += os.read(master, 64)
        while pending:
            if pending[0] == START_BIT:
                print("received %s, answered ACK" % hexes(pending[:1]), flush=True)
                os.write(master, bytes([ACK, CR]))
                pending = pending[1:]
            elif pending[0] == START_COMMAND:
                if len(pending) < 5:
                    break
                command = pending[:5]
                print("received %s, reported it" % hexes(command), flush=True)
                os.write(master, bytes([COMMAND_RECEIVED]) + command[1:4] + bytes([CR]))
                pending = pending[5:]
            else:
                print("received %s, passed over" % hexes(pending[:1]), flush=True)
                pending = pending[1:]


def send_input(master):
    for line in sys.stdin:
        try:
            os.write(master, bytes.fromhex(line))
            print("sent %s" % hexes(bytes.fromhex(line)), flush=True)
        except ValueError as error:
            print("not hex bytes: %s" % error, flush=True)


def main():
    link = sys.argv[1]
    master, slave = pty.openpty()
    # Raw: every byte passes as it is, CR included.
    tty.setraw(slave)
    if os.path.islink(link):
        os.remove(link)
    os.symlink(os.ttyname(slave), link)
    print("X10 controller stand-in on %s (%s)" % (link, os.ttyname(slave)), flush=True)
    threading.Thread(target=serve, args=(master,), daemon=True).start()
    try:
        if len(sys.argv) > 2:
            threading.Thread(target=send_input, args=(master,), daemon=True).start()
            subprocess.call(sys.argv[2:])
        else:
            send_input(master)
    finally:
        os.remove(link)


if __name__ == "__main__":
    main()
