using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq;
using System.IO;

namespace Velnoza.QuickLoop.UI
{
    /// <summary>
    /// Maps each language name to its file and holds the numbered texts of the one language loaded
    /// last.
    /// </summary>
    public class LanguageHandler
    {
        private string currentPath = "";
        private string currentLanguage = "";
        private Dictionary<string, string> languagePathHash = new Dictionary<string, string>();
        Dictionary<int, string> currentLanguageDictionary = new Dictionary<int, string>();

        public LanguageHandler()
        {
            // Language files are looked up in a Languages folder beside the application assembly.
            currentPath = Path.GetDirectoryName(System.Windows.Application.ResourceAssembly.Location);
        }

        /// <summary>
        /// gets the current language
        /// </summary>
        public string CurrentLanguage
        {
            get
            {
                return currentLanguage;
            }
        }

        /// <summary>
        /// The same instance is cleared and refilled on each load, so holders of this reference see
        /// the new texts.
        /// </summary>
        public Dictionary<int, string> CurrentLanguageDictionary
        {
            get
            {
                return currentLanguageDictionary;
            }
        }

        /// <summary>
        /// Gets the available languages. Whereas parameter 0= contains the language for this file. We will use this
        /// language to display in a drowpdown to let the user select the language
        /// </summary>
        /// <returns></returns>
        public string[] GetAvailableLanguages()
        {
            //start fresh
            this.languagePathHash.Clear();
            //walk through all files in teh directory with extension *.###
            foreach (string file in Directory.GetFiles(currentPath + "\\Languages", "QL_Language.???"))
            {
                // The extension is the last dot-separated part, e.g. "QL_Language.031" gives
                // "031".
                string[] parts = file.Split('.');
                string LanguageExtension = parts[parts.Length - 1];
                //make sure extension is a number; any other file, such as a backup copy, is skipped
                if (!int.TryParse(LanguageExtension, out _))
                {
                    continue;
                }
                //make sure we have exactly three chars
                if (LanguageExtension.Length == 3)
                {
                    //now we want to read the first line and let us know about the language
                    using (StreamReader sr = new StreamReader(file))
                    {
                        while (!sr.EndOfStream)
                        {
                            string line = sr.ReadLine();
                            // Only the first "0=" line names the language. "0=English" lists as
                            // "English". A second file with the same name makes Add throw.
                            if (line.StartsWith("0="))
                            {
                                //add to our local hash
                                languagePathHash.Add(line.Split('=')[1], file);
                                break;
                            }
                        }
                    }
                }
                else
                {
                    // A region number which is not three characters long is not (yet)
                    // implemented, so that file is skipped.
                    continue;
                }

                
            }
            // Files without a "0=" line are not listed.
            return languagePathHash.Keys.ToArray();
        }

        /// <summary>
        /// Loads the language itself and stores the language dictionary with the received language (top line '0=')
        /// </summary>
        /// <param name="language"></param>
        public void LoadLanguage(string language)
        {
            // The language must be a name returned by GetAvailableLanguages, or the lookup throws.
            string filePath = languagePathHash[language];
            currentLanguage = language;
            //first we clear the current dictionary
            currentLanguageDictionary.Clear();
            //read the file and
            StreamReader myFile = new StreamReader(filePath);
            //read the file line by line
            while (!myFile.EndOfStream)
            {
                //read a line
                string line = myFile.ReadLine();
                //ignore empty lines and comments which start with a semicolon ';' e.g. ';welcome screen'
                if (!string.IsNullOrEmpty(line) && !line.StartsWith(";"))
                {
                    //split of at = ...
                    string[] parts = line.Split('=');
                    // Text after the first '=' is rejoined, so "5=a=b" stores "a=b" under 5.
                    if(parts.Length > 2)
                    {
                        string Message = parts[1];
                        //we have a = outside of key positions ...
                        for (int i = 2; i < parts.Length; i++)
                        {
                            Message = Message + "=" + parts[i];
                        }
                        parts[1] = Message;
                    }
                    //and store the text
                    try
                    {
                        // Lines with a non-numeric key or no '=' throw here and are skipped.
                        int key = int.Parse(parts[0]);
                        // For a repeated key, the later line wins.
                        if (!currentLanguageDictionary.ContainsKey(key))
                        {
                            currentLanguageDictionary.Add(key, parts[1]);
                        }
                        else
                        {
                            currentLanguageDictionary[key] = parts[1];
                        }
                    }
                    catch
                    {

                    }
                }
            }
            myFile.Close();
        }


    }
}
