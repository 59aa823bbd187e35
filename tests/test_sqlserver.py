"""dbType sqlserver: the SQL Server branches of the jobs, through the SQL Server stand-in to its PostgreSQL mirror."""
import pytest

from conftest import KEY, Page, connections, psql, restore_tlapi_key, use_settings
from test_admin import lists
from test_editor import DOK


@pytest.fixture(scope="module", autouse=True)
def sqlserver():
    use_settings(dbType="sqlserver")
    yield
    use_settings()


def mssql(sql):
    return psql(sql, db="tlconnect_sqlserver")


def test_editor_saves_and_keeps_history():
    before = connections("tlconnect_sqlserver")
    p = Page(f"Default.aspx?dokID={DOK}&apikey={KEY}")
    assert p.field("txtPaataleTekst") == "Ejerne af matr.nr. 7b"
    p.post("btnSave", txtNoter="Vejen er flyttet", txtPaataleCVR="29189846", txtUser="anne", txtFraSide="2")
    p.post("btnSave", txtNoter="Vejen er nedlagt")
    assert mssql("SELECT noter, fra_side, \"user\", enddate IS NULL FROM tlconnect.tl_customdata ORDER BY gid") == \
        "Vejen er flyttet|2|anne|f\nVejen er nedlagt|2|anne|t"
    assert p.text("lblSidstRettet").startswith("Sidst rettet af brugeren: anne den ")
    assert "Vejen er flyttet</td>" in p.html and "40_A_123#page=2" in p.html
    mssql("UPDATE tlconnect.tl_customdata SET noter = '<b>Vejen</b> er flyttet' WHERE enddate IS NOT NULL")
    assert "&lt;b&gt;Vejen&lt;/b&gt; er flyttet</td>" in Page(f"Default.aspx?dokID={DOK}&apikey={KEY}").html
    assert connections("tlconnect_sqlserver") <= before


def test_admin_lists_one_row_a_search_word():
    before = connections("tlconnect_sqlserver")
    p = Page("Admin.aspx?apikey=" + KEY)
    p.post("btnKatNy", txtKat="Vej").post(target="lstKategori", lstKategori="Vej")
    p.post("btnSubKatNy", txtSubKat="Adgang").post(target="lstSubKategori", lstSubKategori="Adgang")
    p.post("btnSoegeOrdNy", txtSoegeOrd="sti").post("btnSoegeOrdNy", txtSoegeOrd="fortov")
    assert mssql("SELECT * FROM tlconnect.kategori ORDER BY soegeord") == "Vej|Adgang|fortov\nVej|Adgang|sti"
    p.post(target="lstSoegeOrd", lstSoegeOrd="sti").post("btnSoegeOrdSlet")
    assert lists(p) == [["Vej"], ["Adgang"], ["fortov"]] and mssql("SELECT count(*) FROM tlconnect.kategori") == "1"
    assert "SqlException" in p.post("btnSoegeOrdNy", txtSoegeOrd="s" * 201).html
    assert connections("tlconnect_sqlserver") <= before


def test_new_api_key_and_the_key_checks():
    assert Page("About.aspx?apikey=" + KEY).shows("tab2Search")
    assert not Page("About.aspx?apikey=forkert").shows("tab2Search")
    p = Page("Admin.aspx?apikey=" + KEY).post("btnAPIkey")
    new = mssql("SELECT apikey FROM tlconnect.apikey")
    try:
        assert new != KEY and p.url.endswith("apikey=" + new)
        assert "Mangler API-nøgle" in Page("SoegServitut.aspx?apikey=" + KEY).html
        search = Page("SoegServitut.aspx?apikey=" + new).post("btnSearchServitut", txtSearchServitut="vej")
        assert search.shows("divSearchResult")
    finally:
        restore_tlapi_key(new)
