namespace ElveTro
{
    /// <summary>
    /// One item of a SIM toolkit menu: the text shown and the id the modem selects it by.
    /// </summary>
    public class StkMenuItem
    {
        public string text;
        public int id;

        public StkMenuItem(string text, int id)
        {
            this.text = text;
            this.id = id;
        }

        public override string ToString()
        {
            return text;
        }
    }
}
