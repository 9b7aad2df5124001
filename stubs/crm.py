# Stand-in for the CRM server that sqlProc sends new callers to (set_phone.php).
# Usage: python3 stubs/crm.py PORT
# Listens on 127.0.0.1:PORT; reach it by running sqlProc with http_proxy=http://127.0.0.1:PORT.
# Prints "userid gogag_phone" for each request it takes.
import sys
from http.server import BaseHTTPRequestHandler, HTTPServer
from urllib.parse import urlsplit, parse_qs


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        # Through a proxy the request target is the whole URL, else only the path.
        url = urlsplit(self.path)
        if url.path != "/manage/mms/set_phone.php":
            self.send_error(404)
            return
        query = parse_qs(url.query)
        print(query.get("userid", [""])[0], query.get("gogag_phone", [""])[0], flush=True)
        body = b"OK"
        self.send_response(200)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def log_message(self, *args):
        pass


HTTPServer(("127.0.0.1", int(sys.argv[1])), Handler).serve_forever()
