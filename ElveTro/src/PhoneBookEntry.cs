/*
 * A serializable record of one phone-book entry; the parameterless constructor keeps the defaults
 * of id 99 and type "129", while the other sets all four fields.
 */
using System;

namespace ElveTro
{
    [Serializable]
    public class PhoneBookEntry
    {
        public string name = "";
        public string number = "";
        public int id = 99;
        public string type = "129";
        //methods

        public PhoneBookEntry() {}        

        public PhoneBookEntry(int id, string number, string type, string name)
        {
            this.name = name; 
            this.number = number;
            this.type = type;
            this.id = id;
        }
    }
}
