# Runs the built sqlProc.exe under Mono as a user would, against the stand-ins in stubs/.
# Build first: dotnet build src
import os, shutil, socket, sqlite3, subprocess, sys, tempfile, time

ROOT = os.path.dirname(os.path.dirname(os.path.abspath(__file__)))
BUILD = os.path.join(ROOT, "src", "bin", "Debug", "net48")
# Under Mono, get_kt looks for the call log under this name in the working folder.
LOG = "\\KT CallManager office\\KTOpenAPI\\KPD_API.dat"
results = []


def check(name, ok, detail):
    results.append(ok)
    print(("PASS " if ok else "FAIL ") + name + ("" if ok else ": " + repr(detail)), flush=True)


def start_crm(out_path):
    with socket.socket() as s:
        s.bind(("127.0.0.1", 0))
        port = s.getsockname()[1]
    crm = subprocess.Popen([sys.executable, os.path.join(ROOT, "stubs", "crm.py"), str(port)],
                           stdout=open(out_path, "w"))
    for _ in range(100):
        try:
            socket.create_connection(("127.0.0.1", port), 0.1).close()
            return crm, port
        except OSError:
            time.sleep(0.1)
    raise RuntimeError("stubs/crm.py did not start")


def new_folder():
    folder = tempfile.mkdtemp()
    for name in os.listdir(BUILD):
        shutil.copy(os.path.join(BUILD, name), folder)
    return folder


def add_calls(folder, *callers):
    con = sqlite3.connect(os.path.join(folder, LOG))
    if not con.execute("select name from sqlite_master where name = 'call_list'").fetchone():
        con.executescript(open(os.path.join(ROOT, "stubs", "call_list.sql")).read())
    con.executemany("insert into call_list (cl_caller) values (?)", [(c,) for c in callers])
    con.commit()
    con.close()


def run(folder):
    env = dict(os.environ, http_proxy="http://127.0.0.1:%d" % port)
    return subprocess.run(["mono", os.path.join(folder, "sqlProc.exe"), "user7"], cwd=folder, env=env).returncode


def received():
    # What stubs/crm.py printed since the last call, "userid phone" a request.
    return [line.split() for line in out.readlines()]


def saved(folder):
    path = os.path.join(folder, "ktidx.txt")
    return open(path, encoding="utf-8-sig").read() if os.path.exists(path) else None


out_path = tempfile.mktemp()
crm, port = start_crm(out_path)
out = open(out_path)
try:
    # The job: a first run marks the newest row; the next sends each new 010 caller once.
    folder = new_folder()
    add_calls(folder, "01000000001", "0212345678", "01011112222")
    rc = run(folder)
    sent = received()
    check("first run sends only the newest row", rc == 0 and sent == [["user7", "01011112222"]]
          and saved(folder) == "3", (rc, sent, saved(folder)))
    add_calls(folder, "01033334444", "0215550000", "01033334444", "01055556666", "0317770000")
    rc = run(folder)
    sent = received()
    check("next run sends new 010 callers once, in order", rc == 0 and saved(folder) == "8"
          and sent == [["user7", "01033334444"], ["user7", "01055556666"]], (rc, sent, saved(folder)))
    shutil.rmtree(folder)

    # No call log: nothing is sent and no position is written.
    folder = new_folder()
    rc = run(folder)
    sent = received()
    check("no call log sends nothing", rc == 0 and sent == [] and saved(folder) is None, (rc, sent, saved(folder)))
    shutil.rmtree(folder)
finally:
    crm.kill()
    os.remove(out_path)

print("%d passed, %d failed" % (results.count(True), results.count(False)))
sys.exit(0 if all(results) else 1)
