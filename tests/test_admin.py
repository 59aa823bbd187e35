"""The admin page, Admin.aspx: categories, subcategories, search words, and a new API key."""
import re

from conftest import KEY, Page, connections, psql, restore_tlapi_key


def lists(p):
    return [re.findall(r">([^<]*)</option>", re.search(r'\$%s"[^>]*>(.*?)</select>' % n, p.html, re.S).group(1))
            for n in ("lstKategori", "lstSubKategori", "lstSoegeOrd")]


def table():
    return psql("SELECT overkategori, kategori, soegeord FROM tlconnect.kategori ORDER BY 1, 2")


def test_categories_subcategories_and_search_words():
    before = connections()
    p = Page("Admin.aspx?apikey=" + KEY)
    assert p.field("txtAPIkey") == KEY and 'value="https://servitut-api.example/TLAPI/v1/export/"' in p.html
    p.post("btnKatNy", txtKat="Vej").post("btnKatNy", txtKat="Hegn")
    assert lists(p) == [["Hegn", "Vej"], [], []] and table() == "Hegn|Andet|\nVej|Andet|"
    p.post(target="lstKategori", lstKategori="Vej").post("btnSubKatNy", txtSubKat="Adgang")
    assert lists(p) == [["Hegn", "Vej"], ["Adgang", "Andet"], []]
    p.post(target="lstSubKategori", lstSubKategori="Adgang")
    p.post("btnSoegeOrdNy", txtSoegeOrd="sti").post("btnSoegeOrdNy", txtSoegeOrd="fortov")
    assert lists(p)[2] == ["sti", "fortov"] and "Vej|Adgang|{sti,fortov}" in table()
    p.post(target="lstSoegeOrd", lstSoegeOrd="sti").post("btnSoegeOrdSlet")
    assert lists(p)[2] == ["fortov"] and "Vej|Adgang|{fortov}" in table()
    p.post(target="lstSubKategori", lstSubKategori="Adgang").post("btnSubKatSlet")
    assert lists(p)[1] == ["Andet"] and "Adgang" not in table()
    p.post(target="lstKategori", lstKategori="Hegn").post("btnKatSlet")
    assert lists(p)[0] == ["Vej"] and table() == "Vej|Andet|"
    assert connections() <= before


def test_empty_duplicate_and_andet_are_refused():
    p = Page("Admin.aspx?apikey=" + KEY)
    p.post("btnKatNy", txtKat="")
    assert table() == ""
    p.post("btnKatNy", txtKat="Vej").post(target="lstKategori", lstKategori="Vej")
    p.post("btnSubKatNy", txtSubKat="").post("btnSubKatNy", txtSubKat="Andet")
    p.post("btnSubKatNy", txtSubKat="Adgang").post("btnSubKatNy", txtSubKat="Adgang")
    p.post("btnSoegeOrdNy", txtSoegeOrd="")
    assert table() == "Vej|Adgang|\nVej|Andet|" and lists(p)[1] == ["Adgang", "Andet"]


def test_new_api_key_replaces_the_old_one():
    p = Page("Admin.aspx?apikey=" + KEY).post("btnAPIkey")
    new = psql("SELECT apikey FROM tlconnect.apikey")
    try:
        assert new != KEY and p.url.endswith("Admin.aspx?apikey=" + new) and p.field("txtAPIkey") == new
        assert "Mangler API-nøgle" in Page("Admin.aspx?apikey=" + KEY).html
        search = Page("SoegServitut.aspx?apikey=" + new).post("btnSearchServitut", txtSearchServitut="vej")
        assert search.shows("divSearchResult")
    finally:
        restore_tlapi_key(new)
