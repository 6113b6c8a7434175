namespace InSight
{
	using System;
	using System.Collections.Generic;
	using System.Collections.Specialized;
	using System.Windows.Forms;
	using System.IO;
	using System.Text.RegularExpressions;

	/// <summary>
	/// Holds translation tables keyed by language name and looks up text for the language stored in
	/// the settings file.
	/// </summary>
	public static class Translation
	{
		//store the languages with the translations
		private static Dictionary<string, Dictionary<string, string>> _Languages = new Dictionary<string, Dictionary<string, string>>() ;
		private static string DefaultLanguage =  "English";
		private static string language = "" ;

		static public string Language
		{ 
			get 
			{ 
				// An empty value means not yet read; an empty setting falls back to the default
				// language.
				if (language == "" )
				{
					language = LIB_INITools.ReadINIKeyInfo("Language","Language");
					if (language == "")
						language = DefaultLanguage;
				}
				return language ; 
			}
			set 
			{ 
				language = value;
				// Setting the language also saves it to the settings file.
				LIB_INITools.WriteINIKeyInfo("Language","Language",language);
			}
		}

		static public StringCollection Languages
		{ 
			get 
			{ 
				// create list because _Languages.Values is a collection object not a type
				StringCollection coll = new StringCollection();
				foreach (var key in _Languages.Keys)
				{
					coll.Add(key);
				}
				return coll ; 
			}
		}

		static public string GetTranslation(string TranslationKey)
		{
			// check the language 
			if (!_Languages.ContainsKey(Language))
				return TranslationKey;

			// check the key
			if (!_Languages[Language].ContainsKey(TranslationKey))
				return TranslationKey;

			// lookup and return the translation
			return _Languages[Language][TranslationKey];
		}

		static public void SetupTranslation(String TranslationDirectory)
		{
			// Every file in the folder is loaded, whatever its extension.
			String[] FileSet = Directory.GetFiles(TranslationDirectory);
			foreach (String AFile in FileSet)
			{
				LoadTranslationFile(AFile);
			}
	
		}

		/* LoadTranslationFile()

		Format:

		"Attribute:Name" : "English"
		"Data1" : "Data1eng",
		"Data2" : "Data2eng",
		"Data3" : "Data3eng"

		*/ 

		private static void LoadTranslationFile(string TranslationFile)
		{
			string FileText = "" ;

			using (System.IO.StreamReader reader = new System.IO.StreamReader(TranslationFile,true)) 
			{
				FileText = reader.ReadToEnd() ;
			}						

			FileText =  FileText.Replace("\r","") ; // Remove CRs. Keep the \n
		
			// Pull Quoted "key":"value" text out of the file text
			System.Text.RegularExpressions.Regex TagExtractor = new System.Text.RegularExpressions.Regex(@"""(?<!\\)(?<key>.*?)(?<!\\)""", RegexOptions.Compiled | RegexOptions.Singleline);
			MatchCollection CompletedMatches = TagExtractor.Matches(FileText) ;
			
			Dictionary<string, string> LanguageTable = new Dictionary<string, string>() ;

			// loop through and look for key value pairs
			for (int index = 0; index+1 < CompletedMatches.Count; index+=2)
				LanguageTable[CompletedMatches[index].Groups["key"].Value] = CompletedMatches[index+1].Groups["key"].Value ;

			string LanguageName;

			// Without an "Attribute:Name" entry the file name without its extension becomes the
			// language name.
			if (!LanguageTable.TryGetValue("Attribute:Name",out LanguageName))
			LanguageName = System.IO.Path.GetFileNameWithoutExtension(TranslationFile) ;
	
			// make sure the language name doesn't already exist
			if (_Languages.ContainsKey(LanguageName))
			{
				// A duplicate language name keeps the first loaded table and skips this file.
				MessageBox.Show("Error in LoadTranslationFile(string TranslationFile): Duplicate translation name: " + LanguageName) ;
				return;
			}

			// add the dictionary to the list of languages
			_Languages.Add(LanguageName,LanguageTable) ;
		}
	}
}
