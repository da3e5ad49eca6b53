/*
 * Reads the DATA.xml catalogue in a given directory and returns lists or single values from it.
 * Each public method opens, parses and closes the file by itself, so every call sees the file's
 * current content, for instance after it is downloaded again. It reads FentaTec/LIBRARY/FONT
 * entries with N (name) and S (series ID) children, FentaTec/FILES/<type>/FILE entries, PROGRAM's
 * VERSION and SERVER, and FAQ/QUESTION entries with Q and A children. Attributes are read by
 * position, not by name, so their order in the file decides their meaning.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;
using KLIPTIKDEV;

namespace FentaTec
{
    class XMLManager
    {
        /// <summary>
        /// Key under which the DiacriticFilter registry value is looked up.
        /// </summary>
        static string _appName = "FentaTec";
        /// <summary>
        /// Returns the N text of each FONT whose first attribute is "1". When category is null, no
        /// category check applies; otherwise the third attribute must equal category exactly. When
        /// the DiacriticFilter registry value is "1", the second attribute must also be "1". For
        /// example, a FONT with attributes "1", "0", "Serif" is dropped under filter "1", but under
        /// filter "0" it is kept for a null category or for "Serif". Document order is kept, and
        /// duplicates are not removed.
        /// </summary>
        public static String[] GetActiveFonts(String directory, string category)
        {
            String diacriticFilter = RegistryManager.GetKeyValue(_appName, "DiacriticFilter");
            List<String> strings = new List<string>();
            StreamReader reader = new StreamReader(Path.Combine(directory, "DATA.xml"));
            XmlTextReader txtReader = new XmlTextReader(reader);
            // With no resolver, external resources referenced by the file are not fetched while it
            // loads.
            txtReader.XmlResolver = null;
            XmlDocument root = new XmlDocument();
            root.Load(txtReader);
            // SelectSingleNode returns null when the path is missing, and the next line then
            // throws NullReferenceException.
            XmlNode node = root.SelectSingleNode("FentaTec/LIBRARY");
            XmlNodeList fonts = node.SelectNodes("FONT");
            foreach (XmlNode font in fonts)
            {
                if (font.Attributes[0].Value.ToString() == "1")
                {
                    if (category == null)
                    {
                        if (diacriticFilter == "1")
                        {
                            if (font.Attributes[1].Value.ToString() == "1")
                            {
                                XmlNode family = font.SelectSingleNode("N");
                                String fname = family.InnerText;
                                strings.Add(fname);
                            }
                        }
                        else
                        {
                            XmlNode family = font.SelectSingleNode("N");
                            String fname = family.InnerText;
                            strings.Add(fname);
                        }
                    }
                    else
                    {
                        if (font.Attributes[2].Value.ToString() == category)
                        {
                            if (diacriticFilter == "1")
                            {
                                if (font.Attributes[1].Value.ToString() == "1")
                                {
                                    XmlNode family = font.SelectSingleNode("N");
                                    String fname = family.InnerText;
                                    strings.Add(fname);
                                }
                            }
                            else
                            {
                                XmlNode family = font.SelectSingleNode("N");
                                String fname = family.InnerText;
                                strings.Add(fname);
                            }                 
                        }
                    }
                }
            }
            // Clearing root only drops the reference; the readers are then closed in reverse order
            // of creation.
            root = null;
            txtReader.Close();
            reader.Close();
            return strings.ToArray();
        }

        /// <summary>
        /// Returns the distinct third-attribute values in first-seen order, inactive fonts
        /// included, compared exactly and with case. For example, Serif, Sans, Serif gives [Serif,
        /// Sans].
        /// </summary>
        public static String[] GetFontCategories(String directory)
        {
            List<String> strings = new List<string>();
            StreamReader reader = new StreamReader(Path.Combine(directory, "DATA.xml"));
            XmlTextReader txtReader = new XmlTextReader(reader);
            txtReader.XmlResolver = null;
            XmlDocument root = new XmlDocument();
            root.Load(txtReader);
            XmlNode node = root.SelectSingleNode("FentaTec/LIBRARY");
            XmlNodeList fonts = node.SelectNodes("FONT");
            foreach (XmlNode font in fonts)
            {
                bool exists = false;
                string currentCategory = font.Attributes[2].Value.ToString();
                foreach (var item in strings)
                {
                    if (item == currentCategory)
                    {
                        exists = true;
                    }
                }
                if (!exists)
                {
                    strings.Add(currentCategory);
                }
            }
            root = null;
            txtReader.Close();
            reader.Close();
            return strings.ToArray();
        }

        /// <summary>
        /// fontType is put into the XPath as an element name under FILES. This method and
        /// GetFontFileIDs walk the same FILE nodes in document order, so index i in each result
        /// refers to the same FILE element.
        /// </summary>
        public static String[] GetFontFiles(String directory, String fontType)
        {
            List<String> strings = new List<string>();
            StreamReader reader = new StreamReader(Path.Combine(directory, "DATA.xml"));
            XmlTextReader txtReader = new XmlTextReader(reader);
            txtReader.XmlResolver = null;
            XmlDocument root = new XmlDocument();
            root.Load(txtReader);
            // A fontType with no matching element makes node null, and SelectNodes then throws.
            XmlNode node = root.SelectSingleNode("FentaTec/FILES/" + fontType);
            XmlNodeList files = node.SelectNodes("FILE");
            foreach(XmlNode file in files)
            {
                String filename = file.InnerText;
                strings.Add(filename);
            }
            root = null;
            txtReader.Close();
            reader.Close();
            return strings.ToArray();
        }

        /// <summary>
        /// Returns the S text of the first FONT whose N text equals font exactly, or "" when none
        /// matches. Every FONT scanned before the match must have an N child, and the match must
        /// have an S child.
        /// </summary>
        public static String GetFontSeriesID(String directory, String font)
        {
            String id = "";
            StreamReader reader = new StreamReader(Path.Combine(directory, "DATA.xml"));
            XmlTextReader txtReader = new XmlTextReader(reader);
            txtReader.XmlResolver = null;
            XmlDocument root = new XmlDocument();
            root.Load(txtReader);
            XmlNode node = root.SelectSingleNode("FentaTec/LIBRARY");
            XmlNodeList fonts = node.SelectNodes("FONT");
            foreach (XmlNode fontNode in fonts)
            {
                XmlNode family = fontNode.SelectSingleNode("N");
                String fname = family.InnerText;
                if (fname == font)
                {
                    XmlNode sid = fontNode.SelectSingleNode("S");
                    id = sid.InnerText;
                    root = null;
                    txtReader.Close();
                    reader.Close();
                    return id;
                }
            }
            root = null;
            txtReader.Close();
            reader.Close();
            return id;
        }


        /// <summary>
        /// Returns the first attribute of each FILE. For example, a value of "2" with series "AB"
        /// is what FontManager turns into "AB2.ttf".
        /// </summary>
        public static String[] GetFontFileIDs(String directory, String fontType)
        {
            List<String> strings = new List<string>();
            StreamReader reader = new StreamReader(Path.Combine(directory, "DATA.xml"));
            XmlTextReader txtReader = new XmlTextReader(reader);
            txtReader.XmlResolver = null;
            XmlDocument root = new XmlDocument();
            root.Load(txtReader);
            XmlNode node = root.SelectSingleNode("FentaTec/FILES/" + fontType);
            XmlNodeList files = node.SelectNodes("FILE");
            foreach (XmlNode file in files)
            {
                String fileId = file.Attributes[0].Value.ToString();
                strings.Add(fileId);
            }
            root = null;
            txtReader.Close();
            reader.Close();
            return strings.ToArray();
        }

        /// <summary>
        /// The node stays readable after the readers close because the whole document is already in
        /// memory. A missing VERSION element makes the last line throw.
        /// </summary>
        public static String GetVersion(String directory)
        {
            StreamReader reader = new StreamReader(Path.Combine(directory, "DATA.xml"));
            XmlTextReader txtReader = new XmlTextReader(reader);
            txtReader.XmlResolver = null;
            XmlDocument root = new XmlDocument();
            root.Load(txtReader);
            XmlNode node = root.SelectSingleNode("FentaTec/PROGRAM/VERSION");
            root = null;
            txtReader.Close();
            reader.Close();
            return node.InnerText;
        }

        /// <summary>
        /// Returns the SERVER inner text as it is, without trimming.
        /// </summary>
        public static String GetServerAddress(String directory)
        {
            StreamReader reader = new StreamReader(Path.Combine(directory, "DATA.xml"));
            XmlTextReader txtReader = new XmlTextReader(reader);
            txtReader.XmlResolver = null;
            XmlDocument root = new XmlDocument();
            root.Load(txtReader);
            XmlNode node = root.SelectSingleNode("FentaTec/PROGRAM/SERVER");
            root = null;
            txtReader.Close();
            reader.Close();
            return node.InnerText;
        }

        /// <summary>
        /// Both this method and GetFAQAnswers read QUESTION nodes in document order, so question i
        /// and answer i come from the same element. Every QUESTION needs a Q child, or the loop
        /// throws.
        /// </summary>
        public static String[] GetFAQQuestions(String directory)
        {
            List<String> strings = new List<string>();
            StreamReader reader = new StreamReader(Path.Combine(directory, "DATA.xml"));
            XmlTextReader txtReader = new XmlTextReader(reader);
            txtReader.XmlResolver = null;
            XmlDocument root = new XmlDocument();
            root.Load(txtReader);
            XmlNode node = root.SelectSingleNode("FentaTec/FAQ");
            XmlNodeList questions = node.SelectNodes("QUESTION");
            foreach (XmlNode question in questions)
            {
                XmlNode quest = question.SelectSingleNode("Q");
                String questText = quest.InnerText;
                strings.Add(questText);
            }
            root = null;
            txtReader.Close();
            reader.Close();
            return strings.ToArray();
        }

        /// <summary>
        /// Every QUESTION needs an A child, or the loop throws.
        /// </summary>
        public static String[] GetFAQAnswers(String directory)
        {
            List<String> strings = new List<string>();
            StreamReader reader = new StreamReader(Path.Combine(directory, "DATA.xml"));
            XmlTextReader txtReader = new XmlTextReader(reader);
            txtReader.XmlResolver = null;
            XmlDocument root = new XmlDocument();
            root.Load(txtReader);
            XmlNode node = root.SelectSingleNode("FentaTec/FAQ");
            XmlNodeList questions = node.SelectNodes("QUESTION");
            foreach (XmlNode question in questions)
            {
                XmlNode answer = question.SelectSingleNode("A");
                String answerText = answer.InnerText;
                strings.Add(answerText);
            }
            root = null;
            txtReader.Close();
            reader.Close();
            return strings.ToArray();
        }
    }
}
