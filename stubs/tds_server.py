#!/usr/bin/env python3
"""Stand-in for SQL Server, for running EvraNix here: not SQL Server, and no part of the product.

Speaks the part of TDS that System.Data.SqlClient uses on 127.0.0.1:1433, accepts any login, and
keeps one SQLite file per catalog (the LOGIN7 database name) in DATA_DIR, built from
SCHEMA_DIR/<catalog>.sql, the schema that ships with the main code. Stored procedures' bodies and
plain SQL batches run on SQLite; every row sent back comes from the SQLite data.

    python3 tds_server.py SCHEMA_DIR DATA_DIR [PORT]
"""
import datetime
import os
import re
import socketserver
import sqlite3
import struct
import sys
import threading

COLLATION = bytes([0x09, 0x04, 0xD0, 0x00, 0x34])
PROC_RE = re.compile(r'^\s*CREATE\s+PROCEDURE\s+\[?(\w+)\]?(.*?)\bAS\b(.*)$', re.I | re.S)
lock = threading.Lock()
schemas = {}  # catalog -> (procedures {name: (params, body)}, column types {NAME: declared type})


def split_statements(text):
    text = re.sub(r'--[^\n]*', '', text)
    out, part = [], ''
    for piece in text.split(';'):
        part += piece + ';'
        if sqlite3.complete_statement(part):
            if part.strip(' \t\r\n;'):
                out.append(part.strip())
            part = ''
    return out


def open_catalog(name):
    """Opens the catalog's SQLite file, building it from its schema file the first time."""
    path = os.path.join(DATA_DIR, name + '.db')
    fresh = not os.path.exists(path)
    db = sqlite3.connect(path, isolation_level=None, timeout=30)
    if name not in schemas:
        schema = os.path.join(SCHEMA_DIR, name + '.sql')
        batches = []
        if os.path.exists(schema):
            with open(schema, encoding='utf-8') as f:
                batches = re.split(r'^\s*GO\s*$', f.read(), flags=re.I | re.M)
        procs = {}
        for batch in batches:
            m = PROC_RE.match(batch)
            if m:
                procs[m.group(1).lower()] = (re.findall(r'@(\w+)', m.group(2)), split_statements(m.group(3)))
            elif fresh and batch.strip():
                db.executescript(batch)
        types = {}
        for (table,) in db.execute("SELECT name FROM sqlite_master WHERE type = 'table'").fetchall():
            for col in db.execute('PRAGMA table_info([%s])' % table).fetchall():
                types[col[1].upper()] = col[2].upper().split('(')[0]
        schemas[name] = (procs, types)
    return db


# ---- TDS encoding ----

def b_varchar(s):
    return struct.pack('<B', len(s)) + s.encode('utf-16-le')


def us_varchar(s):
    return struct.pack('<H', len(s)) + s.encode('utf-16-le')


def envchange(kind, new, old):
    body = bytes([kind]) + new + old
    return b'\xE3' + struct.pack('<H', len(body)) + body


def done(token, status, count=0, cmd=0):
    return bytes([token]) + struct.pack('<HHQ', status, cmd, count)


def error(message, number=50000):
    body = (struct.pack('<iBB', number, 1, 16) + us_varchar(message) + b_varchar('tds_server')
            + b_varchar('') + struct.pack('<i', 1))
    return b'\xAA' + struct.pack('<H', len(body)) + body


DECLARED = {'DATETIME': 'datetime', 'BIT': 'bit', 'INT': 'int', 'MONEY': 'float', 'VARCHAR': 'str'}


def column_kind(declared, values):
    """A column of a table gets its declared type; a computed one (COUNT(*)) the type of its values."""
    if declared in DECLARED:
        return DECLARED[declared]
    for v in values:
        if isinstance(v, int):
            return 'int'
        if isinstance(v, float):
            return 'float'
        if v is not None:
            return 'str'
    return 'str'


TYPE_INFO = {'int': b'\x26\x08', 'bit': b'\x68\x01', 'float': b'\x6D\x08', 'datetime': b'\x6F\x08',
             'str': b'\xE7' + struct.pack('<H', 8000) + COLLATION}


def encode_value(kind, v):
    if v is None:
        return b'\xFF\xFF' if kind == 'str' else b'\x00'
    if kind == 'int':
        return b'\x08' + struct.pack('<q', int(v))
    if kind == 'bit':
        return b'\x01' + bytes([1 if int(v) else 0])
    if kind == 'float':
        return b'\x08' + struct.pack('<d', float(v))
    if kind == 'datetime':
        d = datetime.datetime.fromisoformat(str(v))
        since = d - datetime.datetime(1900, 1, 1)
        ticks = round((since.seconds + since.microseconds / 1e6) * 300)
        return b'\x08' + struct.pack('<iI', since.days, ticks)
    data = str(v).encode('utf-16-le')
    return struct.pack('<H', len(data)) + data


def result_set(types, description, rows):
    names = [d[0] for d in description]
    kinds = [column_kind(types.get(n.upper()), [r[i] for r in rows]) for i, n in enumerate(names)]
    out = b'\x81' + struct.pack('<H', len(names))
    for name, kind in zip(names, kinds):
        out += struct.pack('<IH', 0, 0x0001) + TYPE_INFO[kind] + b_varchar(name)
    for row in rows:
        out += b'\xD1' + b''.join(encode_value(k, v) for k, v in zip(kinds, row))
    return out


def run_statements(db, types, statements, params, done_token):
    """Runs each statement; a SELECT sends its rows. Raises sqlite3.Error on a failing statement."""
    out = b''
    for sql in statements:
        cur = db.execute(sql, params)
        if cur.description is not None:
            rows = cur.fetchall()
            out += result_set(types, cur.description, rows) + done(done_token, 0x0011, len(rows), 0xC1)
        else:
            out += done(done_token, 0x0011, max(cur.rowcount, 0))
    return out


# ---- TDS messages ----

def prelogin_reply():
    data = [(0, bytes([15, 0, 0x07, 0xD0, 0, 0])), (1, b'\x02'), (2, b'\x00'), (3, b''), (4, b'\x00')]
    offset = 5 * len(data) + 1
    head, body = b'', b''
    for token, value in data:
        head += struct.pack('>BHH', token, offset + len(body), len(value))
        body += value
    return head + b'\xFF' + body


def login_reply(catalog):
    ack = b'\x01' + bytes([0x74, 0, 0, 0x04]) + b_varchar('tds_server') + bytes([15, 0, 0x07, 0xD0])
    return (envchange(1, b_varchar(catalog), b_varchar('master'))
            + envchange(7, b'\x05' + COLLATION, b'\x00')
            + b'\xAD' + struct.pack('<H', len(ack)) + ack
            + envchange(4, b_varchar('4096'), b_varchar('4096'))
            + done(0xFD, 0))


def skip_all_headers(data):
    return data[struct.unpack_from('<I', data, 0)[0]:]


def parse_rpc(data):
    data = skip_all_headers(data)
    n = struct.unpack_from('<H', data, 0)[0]
    name = data[2:2 + 2 * n].decode('utf-16-le')
    pos = 2 + 2 * n + 2
    params = {}
    while pos < len(data):
        n = data[pos]
        pname = data[pos + 1:pos + 1 + 2 * n].decode('utf-16-le').lstrip('@')
        pos += 1 + 2 * n + 1
        if data[pos] != 0xE7:
            raise ValueError('parameter @%s: only NVARCHAR parameters are supported' % pname)
        pos += 1 + 2 + 5
        size = struct.unpack_from('<H', data, pos)[0]
        pos += 2
        if size == 0xFFFF:
            params[pname] = None
        else:
            params[pname] = data[pos:pos + size].decode('utf-16-le')
            pos += size
    return name, params


class Connection(socketserver.BaseRequestHandler):
    def read_message(self):
        data, kind = b'', None
        while True:
            head = self.recv_exact(8)
            if head is None:
                return None, None
            kind, status, length = struct.unpack('>BBH', head[:4])
            data += self.recv_exact(length - 8)
            if status & 0x01:
                return kind, data

    def recv_exact(self, n):
        buf = b''
        while len(buf) < n:
            chunk = self.request.recv(n - len(buf))
            if not chunk:
                return None
            buf += chunk
        return buf

    def send_message(self, data):
        chunks = [data[i:i + 4088] for i in range(0, len(data), 4088)] or [b'']
        for i, chunk in enumerate(chunks):
            last = 0x01 if i == len(chunks) - 1 else 0x00
            self.request.sendall(struct.pack('>BBHHBB', 0x04, last, len(chunk) + 8, 0, (i + 1) % 256, 0) + chunk)

    def handle(self):
        db, catalog = None, None
        while True:
            kind, data = self.read_message()
            if kind is None:
                break
            if kind == 0x12:
                self.send_message(prelogin_reply())
            elif kind == 0x10:
                offset, length = struct.unpack_from('<HH', data, 68)
                catalog = data[offset:offset + 2 * length].decode('utf-16-le') or 'master'
                with lock:
                    db = open_catalog(catalog)
                self.send_message(login_reply(catalog))
            elif kind == 0x03:
                self.send_message(self.rpc(db, catalog, data))
            elif kind == 0x01:
                types = schemas[catalog][1]
                try:
                    out = run_statements(db, types, split_statements(skip_all_headers(data).decode('utf-16-le')), {}, 0xFD)
                    self.send_message(out + done(0xFD, 0))
                except (sqlite3.Error, ValueError) as ex:
                    self.send_message(error(str(ex)) + done(0xFD, 0x0002))
        if db is not None:
            db.close()

    def rpc(self, db, catalog, data):
        procs, types = schemas[catalog]
        try:
            name, params = parse_rpc(data)
            if name.lower() not in procs:
                return error("Could not find stored procedure '%s'." % name, 2812) + done(0xFE, 0x0002)
            names, body = procs[name.lower()]
            given = {k.lower(): v for k, v in params.items()}
            values = {p: given.get(p.lower()) for p in names}
            out = run_statements(db, types, body, values, 0xFF)
            return out + b'\x79' + struct.pack('<i', 0) + done(0xFE, 0)
        except (sqlite3.Error, ValueError) as ex:
            return error(str(ex)) + done(0xFE, 0x0002)


class Server(socketserver.ThreadingTCPServer):
    daemon_threads = True
    allow_reuse_address = True


if __name__ == '__main__':
    SCHEMA_DIR, DATA_DIR = sys.argv[1], sys.argv[2]
    os.makedirs(DATA_DIR, exist_ok=True)
    port = int(sys.argv[3]) if len(sys.argv) > 3 else 1433
    with Server(('127.0.0.1', port), Connection) as server:
        print('tds_server listening on 127.0.0.1:%d' % port, flush=True)
        server.serve_forever()
