"""The editor, Default.aspx: a note on a servitut is saved, versioned and shown with its history."""
import re

from conftest import KEY, Page, psql

DOK = "8c2f4a10-5d3e-4b7a-9f21-0a1b2c3d4e01"


def rows():
    return psql("SELECT noter, paatalecvr, fra_side, \"user\", enddate IS NULL FROM tlconnect.tl_customdata ORDER BY gid")


def test_note_is_saved_then_replaced_and_kept_in_history():
    p = Page(f"Default.aspx?dokID={DOK}&apikey={KEY}")
    assert p.field("txtPaataleTekst") == "Ejerne af matr.nr. 7b"
    assert "Dok om vejret over matr.nr. 7a" in p.text("lblOpenAkt2")
    assert p.text("lblSidstRettet") == ""

    p.post("btnSave", txtNoter="Vejen er flyttet", txtPaataleCVR="29189846", txtUser="anne", txtFraSide="tre")
    assert rows() == "Vejen er flyttet|29189846|0|anne|t"
    assert p.text("lblSidstRettet").startswith("Sidst rettet af: anne den ")

    p.post("btnSave", txtNoter="Vejen er nedlagt")
    assert rows() == "Vejen er flyttet|29189846|0|anne|f\nVejen er nedlagt|29189846|0|anne|t"
    assert p.field("txtNoter") == "Vejen er nedlagt"
    history = re.findall(r"<td[^>]*>(.*?)</td>", p.html[p.html.index("historik"):])
    assert history[0] == "anne" and history[2] == "Vejen er flyttet" and len(history) == 3
    psql("UPDATE tlconnect.tl_customdata SET noter = '<b>Vejen</b> er flyttet' WHERE enddate IS NOT NULL")
    assert "&lt;b&gt;Vejen&lt;/b&gt; er flyttet</td>" in Page(f"Default.aspx?dokID={DOK}&apikey={KEY}").html


def test_empty_cvr_is_refused_while_cvr_is_required():
    p = Page(f"Default.aspx?dokID={DOK}&apikey={KEY}")
    p.post("btnSave", txtNoter="Uden CVR", txtUser="anne")
    assert psql("SELECT count(*) FROM tlconnect.tl_customdata") == "0"
    assert "Udfyld påtaleberettigets CVR-nummer" in p.html


def test_unknown_servitut_key_or_dokid():
    unknown = Page(f"Default.aspx?dokID=00000000-0000-0000-0000-000000000000&apikey={KEY}")
    assert unknown.shows("lblErr") and not unknown.shows("lblOpenAkt2")
    assert "Mangler API-nøgle" in Page(f"Default.aspx?dokID={DOK}&apikey=forkert").html
    assert "Mangler API-nøgle" in Page(f"Default.aspx?apikey={KEY}").html
