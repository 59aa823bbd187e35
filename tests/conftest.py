"""Helpers for driving the running site over HTTP as a browser would: GET a page, then post its form back."""
import os
import re
import subprocess
import time
from html import unescape
from html.parser import HTMLParser

import pytest
import requests

BASE = os.environ.get("TL_URL", "http://127.0.0.1:8080/")
KEY = "3f6c1e0a9b2d4c7e8f1a2b3c4d5e6f70"
ROOT = os.path.dirname(os.path.dirname(os.path.abspath(__file__)))


SITE = os.path.join(ROOT, "src", "TL-connect_Edit")


def psql(sql, db="tlconnect"):
    env = dict(os.environ, PGPASSWORD="tlconnect")
    return subprocess.run(["psql", "-qAt", "-h", "127.0.0.1", "-U", "tlconnect", "-d", db, "-c", sql],
                          env=env, capture_output=True, text=True, check=True).stdout.strip()


@pytest.fixture(autouse=True)
def fresh_db():
    subprocess.run([os.path.join(ROOT, "run.sh"), "databases"], check=True)


def connections(db="tlconnect"):
    """The connections open to db beside this query's own, once those being closed are gone."""
    time.sleep(1)
    sql = "SELECT count(*) FROM pg_stat_activity WHERE datname = current_database() AND pid <> pg_backend_pid()"
    return int(psql(sql, db))


def use_settings(**values):
    """Overrides Web.config's appSettings through local.config (none: back to Web.config's); the site restarts."""
    path = os.path.join(SITE, "local.config")
    if values:
        with open(path, "w") as f:
            f.write("<appSettings>%s</appSettings>" % "".join('<add key="%s" value="%s" />' % kv for kv in values.items()))
    elif os.path.exists(path):
        os.remove(path)
    os.utime(os.path.join(SITE, "Web.config"))
    time.sleep(1.5)


class _Form(HTMLParser):
    def __init__(self):
        super().__init__()
        self.fields, self._select, self._textarea = {}, None, None

    def handle_starttag(self, tag, attrs):
        a = dict(attrs)
        if "disabled" in a:
            return
        name = a.get("name")
        if tag == "input" and name and a.get("type", "text") not in ("submit", "button", "image"):
            if a.get("type") not in ("checkbox", "radio") or "checked" in a:
                self.fields[name] = a.get("value", "on" if a.get("type") == "checkbox" else "")
        elif tag == "textarea" and name:
            self._textarea, self.fields[name] = name, ""
        elif tag == "select" and name:
            self._select = name
        elif tag == "option" and self._select and "selected" in a:
            self.fields[self._select] = a.get("value")

    def handle_data(self, data):
        if self._textarea:
            self.fields[self._textarea] += data

    def handle_endtag(self, tag):
        if tag == "textarea" and self._textarea:
            self.fields[self._textarea] = re.sub(r"^\r?\n", "", self.fields[self._textarea])
            self._textarea = None
        elif tag == "select":
            self._select = None


class Page:
    """One page in one browser session; `post` sends its form back like a click on a control."""

    def __init__(self, path, session=None):
        self.s = session or requests.Session()
        self._load(self.s.get(BASE + path))

    def _load(self, resp):
        resp.encoding = "utf-8"
        self.url, self.html = resp.url, resp.text
        form = _Form()
        form.feed(self.html)
        self.fields = form.fields

    def field(self, name):
        return next(v for k, v in self.fields.items() if k.endswith("$" + name))

    def key(self, name):
        return re.search(r'([\w$]+\$%s)(?=["&])' % re.escape(name), self.html).group(1)

    def text(self, id_):
        m = re.search(r'id="[^"]*_%s"[^>]*>(.*?)</' % re.escape(id_), self.html, re.S)
        return unescape(m.group(1)) if m else None

    def shows(self, id_):
        return re.search(r'id="[^"]*_%s"' % re.escape(id_), self.html) is not None

    def post(self, button=None, target=None, **values):
        data = dict(self.fields, __EVENTTARGET="", __EVENTARGUMENT="")
        for name, value in values.items():
            data[self.key(name)] = value
        if button:
            data[self.key(button)] = "x"
        if target:
            data["__EVENTTARGET"] = self.key(target)
        self._load(self.s.post(self.url, data=data))
        return self


def restore_tlapi_key(current):
    """Gives the TLAPI stand-in the sample key back after a test changed it."""
    requests.post("http://127.0.0.1:5080/TLAPI/v2/admin/1?token=" + current, json={"apikey": KEY})


@pytest.fixture
def settings():
    yield use_settings
    use_settings()
