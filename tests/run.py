# Runs the built sqlProc.exe under Mono as a user would, against the stand-ins in stubs/.
# Build first: dotnet build src
import os, shutil, socket, sqlite3, subprocess, sys, tempfile, time

ROOT = os.path.dirname(os.path.dirname(os.path.abspath(__file__)))
# Under Mono, get_kt looks for the call log under this name in the working folder.
LOG = "\\KT CallManager office\\KTOpenAPI\\KPD_API.dat"
results = []
TMP = tempfile.mkdtemp()


def check(name, ok, detail):
    results.append(ok)
    print(("PASS " if ok else "FAIL ") + name + ("" if ok else ": " + repr(detail)), flush=True)


def new_folder(name):
    folder = os.path.join(TMP, name)
    shutil.copytree(os.path.join(ROOT, "src", "bin", "Debug", "net48"), folder,
                    ignore=shutil.ignore_patterns("ktidx.txt"))
    return folder


def add_calls(folder, *callers):
    con = sqlite3.connect(os.path.join(folder, LOG))
    if not con.execute("select name from sqlite_master where name = 'call_list'").fetchone():
        con.executescript(open(os.path.join(ROOT, "stubs", "call_list.sql")).read())
    con.executemany("insert into call_list (cl_caller) values (?)", [(c,) for c in callers])
    con.commit()
    con.close()


def run(folder):
    # Returns the exit code, what stubs/crm.py took ("userid phone" a request) and ktidx.txt.
    env = dict(os.environ, http_proxy="http://127.0.0.1:%d" % port)
    rc = subprocess.run(["mono", os.path.join(folder, "sqlProc.exe"), "user7"], cwd=folder, env=env).returncode
    path = os.path.join(folder, "ktidx.txt")
    idx = open(path, encoding="utf-8-sig").read() if os.path.exists(path) else None
    return rc, [line.split() for line in out.readlines()], idx


with socket.socket() as s:
    s.bind(("127.0.0.1", 0))
    port = s.getsockname()[1]
out_path = os.path.join(TMP, "crm.out")
crm = subprocess.Popen([sys.executable, os.path.join(ROOT, "stubs", "crm.py"), str(port)], stdout=open(out_path, "w"))
out = open(out_path)
try:
    for _ in range(100):
        try:
            socket.create_connection(("127.0.0.1", port), 0.1).close()
            break
        except OSError:
            time.sleep(0.1)

    # The job: a first run marks the newest row; the next sends each new 010 caller once,
    # a number inside one already sent included.
    folder = new_folder("job")
    add_calls(folder, "01000000001", "0212345678", "01011112222")
    got = run(folder)
    check("first run sends only the newest row", got == (0, [["user7", "01011112222"]], "3"), got)
    add_calls(folder, "01033334444", "0215550000", "01033334444", "0103333444", "01055556666", "0317770000")
    got = run(folder)
    check("next run sends new 010 callers once, in order",
          got == (0, [["user7", "01033334444"], ["user7", "0103333444"], ["user7", "01055556666"]], "9"), got)

    # No call log: nothing is sent and no position is written.
    got = run(new_folder("nolog"))
    check("no call log sends nothing", got == (0, [], None), got)
finally:
    crm.kill()
    shutil.rmtree(TMP)

print("%d passed, %d failed" % (results.count(True), results.count(False)))
sys.exit(0 if all(results) else 1)
