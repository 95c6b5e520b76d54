#!/usr/bin/env python3
"""Stand-in for SQL Server: a TDS 7.4 server on 127.0.0.1 for Mono's managed SqlClient, its data in SQLite.
It answers PRELOGIN (no encryption) and LOGIN7, runs SQL text batches on SQLite as they are, and runs stored
procedures (RPC) by the one SQL statement that procedures.sql gives for each name, with the caller's parameters.
Result columns take their SQL Server type from the column of that name in the tables (tinyint, int, bit,
decimal(p,s), datetime, nvarchar), else from the value.

    python3 tds_server.py [port, 14330] [database file, sqlserver.db]
Connection string: Data Source=127.0.0.1,14330;User ID=sa;Password=sa;Encrypt=false
"""
import datetime, decimal, re, socket, socketserver, sqlite3, struct, sys, threading

HERE = __file__.rsplit("/", 1)[0] if "/" in __file__ else "."
PORT = int(sys.argv[1]) if len(sys.argv) > 1 else 14330
DB = sys.argv[2] if len(sys.argv) > 2 else "sqlserver.db"

db = sqlite3.connect(DB, check_same_thread=False, isolation_level=None)
lock = threading.Lock()
procedures = {}
script = open(HERE + "/procedures.sql", encoding="utf-8").read()
schema, *parts = re.split(r"^-- procedure (\S+)\n", script, flags=re.M)
db.executescript(schema)
for name, sql in zip(parts[0::2], parts[1::2]):
    procedures[name.lower()] = re.sub(r"--[^\n]*", "", sql).strip()
column_types = {}
for (table,) in db.execute("SELECT name FROM sqlite_master WHERE type = 'table'").fetchall():
    for column in db.execute('PRAGMA table_info("%s")' % table).fetchall():
        column_types[column[1].lower()] = column[2].lower()


def bvarchar(text):
    return bytes([len(text)]) + text.encode("utf-16-le")


def usvarchar(text):
    return struct.pack("<H", len(text)) + text.encode("utf-16-le")


def done(token, status, count=0):
    return struct.pack("<BHHQ", token, status | (0x10 if count else 0), 0, count)


def error(message):
    body = struct.pack("<iBB", 50000, 1, 16) + usvarchar(message) + bvarchar("stand-in") + bvarchar("") + struct.pack("<i", 0)
    return b"\xaa" + struct.pack("<H", len(body)) + body


# ---- values from the client (RPC parameters) ----

class Reader:
    def __init__(self, data, pos=0):
        self.data, self.pos = data, pos

    def take(self, n):
        chunk = self.data[self.pos:self.pos + n]
        self.pos += n
        return chunk

    def unpack(self, fmt):
        return struct.unpack(fmt, self.take(struct.calcsize(fmt)))[0]


def read_type_value(r):
    """TYPE_INFO and the value after it, as a Python value"""
    t = r.unpack("<B")
    fixed = {0x30: "<B", 0x32: "<B", 0x34: "<h", 0x38: "<i", 0x7F: "<q", 0x3E: "<d", 0x3B: "<f"}
    if t == 0x1F:
        return None
    if t in fixed:
        return r.unpack(fixed[t])
    if t == 0x3D:  # DATETIME
        return datetime_value(r.take(8))
    if t in (0x26, 0x68, 0x6D, 0x6F, 0x24, 0x6E):  # INTN BITN FLTN DATETIMN GUID MONEYN
        r.take(1)
        n = r.unpack("<B")
        raw = r.take(n)
        if n == 0:
            return None
        if t == 0x26 or t == 0x68:
            return int.from_bytes(raw, "little", signed=(n > 1))
        if t == 0x6D:
            return struct.unpack("<d" if n == 8 else "<f", raw)[0]
        if t == 0x6F:
            return datetime_value(raw)
        return raw.hex()
    if t in (0x6A, 0x6C):  # DECIMALN NUMERICN
        r.take(2)
        scale = r.unpack("<B")
        n = r.unpack("<B")
        if n == 0:
            return None
        raw = r.take(n)
        value = decimal.Decimal(int.from_bytes(raw[1:], "little")).scaleb(-scale)
        return str(value if raw[0] == 1 else -value)
    if t in (0xE7, 0xEF, 0xA7, 0xAF, 0xA5, 0xAD):  # NVARCHAR NCHAR VARCHAR CHAR VARBINARY BINARY
        maxlen = r.unpack("<H")
        if t in (0xE7, 0xEF, 0xA7, 0xAF):
            r.take(5)  # collation
        if maxlen == 0xFFFF:  # PLP
            total = r.unpack("<Q")
            if total == 0xFFFFFFFFFFFFFFFF:
                return None
            raw = b""
            while True:
                n = r.unpack("<I")
                if n == 0:
                    break
                raw += r.take(n)
        else:
            n = r.unpack("<H")
            if n == 0xFFFF:
                return None
            raw = r.take(n)
        if t in (0xE7, 0xEF):
            return raw.decode("utf-16-le")
        return raw.decode("latin-1") if t in (0xA7, 0xAF) else raw
    raise ValueError("parameter type 0x%02X is not served" % t)


def datetime_value(raw):
    days, ticks = struct.unpack("<iI", raw)
    return (datetime.datetime(1900, 1, 1) + datetime.timedelta(days=days, milliseconds=ticks * 10 / 3)).strftime("%Y-%m-%d %H:%M:%S")


# ---- results to the client ----

def column_type(name, values):
    declared = column_types.get(name.lower(), "")
    sample = next((v for v in values if v is not None), None)
    if declared.startswith("decimal") or declared.startswith("numeric"):
        m = re.search(r"\(\s*\d+\s*,\s*(\d+)\s*\)", declared)
        return ("decimal", int(m.group(1)) if m else 2)
    for kind in ("tinyint", "smallint", "bigint", "int", "bit", "datetime"):
        if declared.startswith(kind):
            return (kind, None)
    if declared.startswith("nvarchar") or isinstance(sample, str):
        return ("nvarchar", None)
    if isinstance(sample, int):
        return ("int", None) if -2**31 <= sample < 2**31 else ("bigint", None)
    if isinstance(sample, float):
        return ("float", None)
    return ("nvarchar", None)


COLLATION = bytes([0x09, 0x04, 0xD0, 0x00, 0x34])  # Latin1_General_CI_AS
INTS = {"tinyint": 1, "smallint": 2, "int": 4, "bigint": 8}


def type_info(kind, scale):
    if kind in INTS:
        return bytes([0x26, INTS[kind]])
    if kind == "bit":
        return bytes([0x68, 1])
    if kind == "decimal":
        return bytes([0x6A, 17, 38, scale])
    if kind == "float":
        return bytes([0x6D, 8])
    if kind == "datetime":
        return bytes([0x6F, 8])
    return b"\xe7\xff\xff" + COLLATION


def value_bytes(kind, scale, v):
    if kind == "nvarchar":
        if v is None:
            return b"\xff" * 8
        data = str(v).encode("utf-16-le")
        return struct.pack("<Q", len(data)) + (struct.pack("<I", len(data)) + data if data else b"") + b"\0\0\0\0"
    if v is None:
        return b"\0"
    if kind in INTS:
        return bytes([INTS[kind]]) + int(v).to_bytes(INTS[kind], "little", signed=kind != "tinyint")
    if kind == "bit":
        return b"\x01" + bytes([1 if v else 0])
    if kind == "decimal":
        n = int((decimal.Decimal(str(v)).scaleb(scale)).to_integral_value(decimal.ROUND_HALF_UP))
        return b"\x11" + bytes([1 if n >= 0 else 0]) + abs(n).to_bytes(16, "little")
    if kind == "float":
        return b"\x08" + struct.pack("<d", float(v))
    if kind == "datetime":
        t = datetime.datetime.fromisoformat(str(v))
        delta = t - datetime.datetime(1900, 1, 1)
        ticks = round((delta.seconds + delta.microseconds / 1e6) * 300)
        return b"\x08" + struct.pack("<iI", delta.days, ticks)
    return b"\0"


def result_set(cursor, rows):
    names = [d[0] for d in cursor.description]
    kinds = [column_type(n, [row[i] for row in rows]) for i, n in enumerate(names)]
    out = b"\x81" + struct.pack("<H", len(names))
    for name, (kind, scale) in zip(names, kinds):
        out += struct.pack("<IH", 0, 0x0001) + type_info(kind, scale) + bvarchar(name)
    for row in rows:
        out += b"\xd1" + b"".join(value_bytes(k, s, v) for (k, s), v in zip(kinds, row))
    return out


def run(sql, params, in_proc):
    """one statement on SQLite: its result set (or none) and its DONE token"""
    with lock:
        cursor = db.execute(sql, params)
        rows = cursor.fetchall()
        count = len(rows) if cursor.description else max(cursor.rowcount, 0)
        body = result_set(cursor, rows) if cursor.description else b""
    return body + done(0xFF if in_proc else 0xFD, 0, count)


def run_procedure(name, params):
    sql = procedures.get(name.lower())
    if sql is None:
        raise ValueError("Could not find stored procedure '%s'." % name)
    sql = re.sub(r"@(\w+)", lambda m: "@" + m.group(1).lower(), sql)
    values = {p: None for p in re.findall(r"@(\w+)", sql)}
    values.update({k.lower(): v for k, v in params.items()})
    return run(sql, values, True) + b"\x79" + struct.pack("<i", 0) + done(0xFE, 0)


def skip_all_headers(data):
    return struct.unpack("<I", data[:4])[0]


def rpc(data):
    r = Reader(data, skip_all_headers(data))
    n = r.unpack("<H")
    name = r.take(2 * n).decode("utf-16-le")
    r.take(2)  # option flags
    params = {}
    while r.pos < len(data):
        pname = r.take(2 * r.unpack("<B")).decode("utf-16-le").lstrip("@")
        r.take(1)  # status flags
        params[pname] = read_type_value(r)
    print("rpc " + name + " " + repr(params), flush=True)
    return run_procedure(name, params)


def batch(data):
    sql = data[skip_all_headers(data):].decode("utf-16-le")
    print("sql " + sql, flush=True)
    out = b""
    for statement in [s for s in sqlite_statements(sql)]:
        out += run(statement, {}, False)
    return out or done(0xFD, 0)


def sqlite_statements(sql):
    statement = ""
    for part in sql.split(";"):
        statement += part + ";"
        if sqlite3.complete_statement(statement):
            if statement.strip(" ;\n\r\t"):
                yield statement
            statement = ""


PRELOGIN = [(0, struct.pack(">IH", 0x0F000000, 0)), (1, b"\x02"), (2, b"\0"), (3, b""), (4, b"\0")]


def prelogin_response():
    header, data, offset = b"", b"", 5 * len(PRELOGIN) + 1
    for token, value in PRELOGIN:
        header += struct.pack(">BHH", token, offset + len(data), len(value))
        data += value
    return header + b"\xff" + data


def login_response():
    body = b"\x01" + bytes([0x74, 0, 0, 4]) + bvarchar("Microsoft SQL Server") + bytes([15, 0, 0, 0])
    collation = b"\x07\x05" + COLLATION + b"\x00"  # ENVCHANGE: the SQL collation that the client writes with string parameters
    return b"\xe3" + struct.pack("<H", len(collation)) + collation + b"\xad" + struct.pack("<H", len(body)) + body + done(0xFD, 0)


class Connection(socketserver.BaseRequestHandler):
    def read_message(self):
        kind, data = None, b""
        while True:
            header = self.read(8)
            if header is None:
                return None, None
            kind, status, length = struct.unpack(">BBH", header[:4])
            data += self.read(length - 8) or b""
            if status & 0x01:
                return kind, data

    def read(self, n):
        buf = b""
        while len(buf) < n:
            chunk = self.request.recv(n - len(buf))
            if not chunk:
                return None
            buf += chunk
        return buf

    def send(self, payload):
        size, packet = 4088, 1
        chunks = [payload[i:i + size] for i in range(0, len(payload), size)] or [b""]
        for i, chunk in enumerate(chunks):
            last = i == len(chunks) - 1
            self.request.sendall(struct.pack(">BBHHBB", 0x04, 1 if last else 0, len(chunk) + 8, 0, packet % 256, 0) + chunk)
            packet += 1

    def handle(self):
        while True:
            kind, data = self.read_message()
            if kind is None:
                return
            try:
                if kind == 0x12:
                    self.send(prelogin_response())
                elif kind == 0x10:
                    self.send(login_response())
                elif kind == 0x03:
                    self.send(rpc(data))
                elif kind == 0x01:
                    self.send(batch(data))
                elif kind == 0x06:
                    self.send(done(0xFD, 0x20))
            except Exception as e:
                print("error " + str(e), flush=True)
                self.send(error(str(e)) + done(0xFD, 0x02))


class Server(socketserver.ThreadingTCPServer):
    daemon_threads = True
    allow_reuse_address = True


if __name__ == "__main__":
    server = Server(("127.0.0.1", PORT), Connection)
    print("listening on 127.0.0.1,%d (%s)" % (PORT, DB), flush=True)
    server.serve_forever()
