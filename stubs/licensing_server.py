#!/usr/bin/env python3
"""Stand-in for the licensing server: answers LoadLicenseByIdGuid and always refuses.

Usage: python3 stubs/licensing_server.py PORT   (listens on 127.0.0.1:PORT)
"""
import re
import sys
from http.server import BaseHTTPRequestHandler, HTTPServer
from xml.sax.saxutils import escape

RESPONSE = """<?xml version="1.0" encoding="utf-8"?>
<soap:Envelope xmlns:soap="http://schemas.xmlsoap.org/soap/envelope/">
  <soap:Body>
    <LoadLicenseByIdGuidResponse xmlns="http://tempuri.org/">
      <LoadLicenseByIdGuidResult>false</LoadLicenseByIdGuidResult>
      <errMsg>No license was found for CommCell id [{0}].</errMsg>
    </LoadLicenseByIdGuidResponse>
  </soap:Body>
</soap:Envelope>"""


class Handler(BaseHTTPRequestHandler):
    def do_POST(self):
        if self.path.split("?")[0] != "/CvLicensingService.asmx":
            self.send_error(404)
            return
        body = self.rfile.read(int(self.headers.get("Content-Length", 0))).decode("utf-8", "replace")
        match = re.search(r"<commcellId>(.*?)</commcellId>", body, re.S)
        data = RESPONSE.replace("{0}", escape(match.group(1).strip() if match else "")).encode("utf-8")
        self.send_response(200)
        self.send_header("Content-Type", "text/xml; charset=utf-8")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)


if __name__ == "__main__":
    HTTPServer(("127.0.0.1", int(sys.argv[1])), Handler).serve_forever()
