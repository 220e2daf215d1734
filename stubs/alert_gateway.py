#!/usr/bin/env python3
"""Stand-in for the alert gateway that SendOTP posts its code to, which can't be reached from here.

Usage: alert_gateway.py OUTBOX [PORT]. Listens on 127.0.0.1 (port 8081 by default) and takes the
JSON body {"RTdetails": {..., "Alertdata": {...}}} that APIcall posts. An alert with an alertID, a
mobileno that is a mobile number (ten digits, the first 6 to 9) and an AlertV1 is delivered, as one
JSON line appended to OUTBOX; any other is answered with {"errorDesc": reason}.
"""
import json
import re
import sys
from http.server import BaseHTTPRequestHandler, HTTPServer

OUTBOX = sys.argv[1]


def deliver(details):
    alert = details["Alertdata"]
    if not details.get("alertID"):
        return "alertID is missing"
    if not re.fullmatch(r"[6-9][0-9]{9}", alert.get("mobileno") or ""):
        return "mobileno is not a mobile number"
    if not alert.get("AlertV1"):
        return "AlertV1 is missing"
    line = {"mobileno": alert["mobileno"], "alertID": details["alertID"],
            "PolicyID": details.get("PolicyID"), "AlertV1": alert["AlertV1"]}
    with open(OUTBOX, "a") as outbox:
        outbox.write(json.dumps(line) + "\n")
    return None


class Gateway(BaseHTTPRequestHandler):
    def do_POST(self):
        body = self.rfile.read(int(self.headers.get("Content-Length", 0)))
        try:
            reason = deliver(json.loads(body)["RTdetails"])
        except (ValueError, KeyError, TypeError) as error:
            reason = "malformed request: %r" % error
        reply = json.dumps({"errorDesc": reason} if reason else {"status": "delivered"}).encode()
        self.send_response(200)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(reply)))
        self.end_headers()
        self.wfile.write(reply)


if __name__ == "__main__":
    port = int(sys.argv[2]) if len(sys.argv) > 2 else 8081
    HTTPServer(("127.0.0.1", port), Gateway).serve_forever()
