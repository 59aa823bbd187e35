"""The search, SoegServitut.aspx, against the TLAPI stand-in."""
import re

from conftest import KEY, Page

PHRASE_URL = "http://127.0.0.1:5080/TLAPI/v1/phrase/?token={0}"


def links(p):
    return re.findall(r"href='https://servitut-api\.example/TLAPI/v1/export/([^']+)'", p.html)


def search(text, **options):
    return Page("SoegServitut.aspx?apikey=" + KEY).post("btnSearchServitut", txtSearchServitut=text, **options)


def test_hits_show_and_the_pager_moves_through_them():
    assert len(links(search("færdsel"))) == 3
    p = search("vej")
    assert p.text("kommuneLabel") == "Resultat af søgning  København,  Frederiksberg kommuner."
    first = links(p)
    assert len(first) == 10 and first[0] == "akt/40_A_100#page=1"
    assert "Søgekvalitet: dårlig (10)" in p.html and "Forekomst i  København kommune." in p.html
    assert p.text("lblpage") == "Side 1"
    p.post(target="lbNext")
    assert p.text("lblpage") == "Side 2" and len(links(p)) == 2 and links(p)[0] not in first
    p.post(target="lbPrevious")
    assert links(p) == first
    p.post(target="lbNext").post(target="lbFirst")
    assert p.text("lblpage") == "Side 1" and links(p) == first
    p.post(target="lbNext").post(target="lbPaging")
    assert p.text("lblpage") == "Side 1"
    assert p.post(target="lbLast").text("lblpage") == "Side 2"


def test_exact_and_whole_tingbog_options_hold_while_paging():
    exact = search("vej", exactOption="on")
    assert len(links(exact)) == 5
    exact.post(target="lbNext")
    assert exact.shows("divSearchFail") and not links(exact)

    everywhere = search("vej", kommuneOption="on")
    assert everywhere.text("kommuneLabel") == "Resultat af søgning i hele tingbogen."
    everywhere.post(target="lbNext")
    hits = links(everywhere)
    assert len(hits) == 10 and "deklaration/d021" in hits
    assert "Titel:</td><td>Byggelinjedeklaration" in everywhere.html and "Forekomst i  Aarhus kommune." in everywhere.html


def test_phrase_search_and_a_stopped_service(settings):
    settings(searchURL=PHRASE_URL)
    assert links(search("god stand", kommuneOption="on")) == ["akt/40_A_100#page=1", "akt/42_A_106#page=3",
                                                             "akt/40_A_112#page=1", "akt/42_A_118#page=3"]
    assert search("stand god").shows("divSearchFail")
    assert "Ingen lokation fundet" in search("fiskeri fra bredden").html

    settings(searchURL="http://127.0.0.1:5099/TLAPI/v1/search/?token={0}")
    p = search("vej")
    assert p.shows("divSearchException") and p.text("serverFailMessage")


def test_empty_text_and_unknown_key():
    assert search("").shows("divSearchFail")
    assert "Mangler API-nøgle" in Page("SoegServitut.aspx?apikey=forkert").html
