namespace TL_connect_Edit
{
    // Request bodies that SoegServitut posts to the TLAPI search service, serialised with Json.NET.
    public class TextQuery<T>
    {
        public T text { get; set; }

        public TextQuery(T text)
        {
            this.text = text;
        }
    }

    public class KommuneQuery<T, U> : TextQuery<T>
    {
        public U komkode { get; set; }

        public KommuneQuery(T text, U komkode) : base(text)
        {
            this.komkode = komkode;
        }
    }

    public class PhraseQuery<T>
    {
        public T phrase { get; set; }

        public PhraseQuery(T phrase)
        {
            this.phrase = phrase;
        }
    }
}
