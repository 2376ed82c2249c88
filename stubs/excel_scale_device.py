#!/usr/bin/env python3
"""Stand-in for the USB "Excel" scale, to try the scale library where there is none.

It opens a serial line (a socat pty pair: the host opens PORT, the device keeps PORT.device),
records itself in the registry as Windows does when the scale is plugged in (the keys that
DeviceManager reads, in Mono's registry under MONO_REGISTRY_PATH: a folder per key, its name in
lower case, with its values in values.xml), sends a frame for each weight typed on its input
("125 g", or "250 oz" for 250 tenths of an ounce), prints the commands it receives, and removes
its keys when it ends.

usage: MONO_REGISTRY_PATH=DIR excel_scale_device.py PORT VENDOR PRODUCT REVISION
"""
import os
import shutil
import subprocess
import sys
import threading
import time
import xml.etree.ElementTree as ElementTree

STX, ETX = b"\x02", b"\x03"
port, vendor, product, revision = sys.argv[1:5]
machine = os.path.join(os.environ["MONO_REGISTRY_PATH"], "LocalMachine")
serial_comm = os.path.join(machine, "hardware", "devicemap", "serialcomm")
device_key = os.path.join(machine, "system", "currentcontrolset", "enum", "usb",
                          ("vid_%s&pid_%s" % (vendor, product)).lower(), "excelscale")
port_value = "\\Device\\ExcelScale_" + os.path.basename(port)


def set_values(folder, values):
    """Writes the values into the key's values.xml, keeping the others; None removes one."""
    os.makedirs(folder, exist_ok=True)
    path = os.path.join(folder, "values.xml")
    root = ElementTree.parse(path).getroot() if os.path.exists(path) else ElementTree.Element("values")
    for name, value in values.items():
        for old in [v for v in root if v.get("name") == name]:
            root.remove(old)
        if isinstance(value, list):
            element = ElementTree.SubElement(root, "value", name=name, type="string-array")
            for item in value:
                ElementTree.SubElement(element, "string").text = item
        elif value is not None:
            ElementTree.SubElement(root, "value", name=name, type="string").text = value
    ElementTree.ElementTree(root).write(path + ".new")
    os.replace(path + ".new", path)


def print_commands(line):
    command = b""
    while True:
        byte = line.read(1)
        if not byte:
            return
        if byte == STX:
            command = b""
        elif byte == ETX:
            print("command: " + command.decode("ascii", "replace"), flush=True)
        else:
            command += byte


socat = subprocess.Popen(["socat", "pty,raw,echo=0,link=%s.device" % port, "pty,raw,echo=0,link=" + port])
try:
    while not (os.path.exists(port) and os.path.exists(port + ".device")):
        time.sleep(0.1)
    line = open(port + ".device", "r+b", buffering=0)
    set_values(device_key, {"HardwareID": ["USB\\VID_%s&PID_%s&REV_%s" % (vendor, product, revision),
                                           "USB\\VID_%s&PID_%s" % (vendor, product)]})
    set_values(os.path.join(device_key, "device parameters"), {"PortName": port})
    set_values(serial_comm, {port_value: port})
    threading.Thread(target=print_commands, args=(line,), daemon=True).start()
    print("plugged in on %s; type a weight such as 125 g or 250 oz" % port, flush=True)
    for text in sys.stdin:
        value, _, unit = text.strip().partition(" ")
        if value.isdigit() and len(value) <= 6 and unit in ("g", "oz"):
            line.write(STX + b"@" + value.zfill(6).encode() + unit.ljust(2).encode() + ETX)
        elif text.strip():
            print("a weight is up to six digits, a space and g or oz", flush=True)
finally:
    if os.path.isdir(device_key):
        shutil.rmtree(device_key)
    if os.path.isdir(serial_comm):
        set_values(serial_comm, {port_value: None})
    socat.terminate()
    socat.wait()
