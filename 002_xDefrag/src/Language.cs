/*
 * Supplies the program's interface texts by language and numeric index. List_Lang gives the
 * selectable language names, taken from the Stored_Language enum. Load_Language turns a name and
 * an index into a string: it matches the name regardless of case and passes the index to one of
 * three private tables. Each table is a chain of if tests for 0 to 55 with its own fallback text
 * for any other number. An index therefore names the same text slot in every table, and a new text
 * must be added to all three tables under the same number.
 */
using System;

namespace xDefrag
{
    class Language
    {
        /// <summary>
        /// Declaration order sets the order of the List_Lang array. The member names are also the
        /// strings Load_Language compares against, so renaming a member changes what callers must
        /// pass.
        /// </summary>
        public enum Stored_Language
        {
            Deutsch, English, Österreich, Français
        }

        /// <summary>
        /// Builds a new four-element array on every call from ToString of each member; for example,
        /// element 2 is the string Österreich.
        /// </summary>
        public string[] List_Lang()
        {
            return new string[] {
                Stored_Language.Deutsch.ToString(),
                Stored_Language.English.ToString(),
                Stored_Language.Österreich.ToString(),
                Stored_Language.Français.ToString()
            };
        }

        public string Load_Language(string Language, int Text_to_Convert)
        {
            try
            {
                // Both sides are lowercased with the current culture, so English, ENGLISH and
                // english all select the same table. A null name throws on ToLower and ends in the
                // empty catch.
                if (Language.ToLower() == Stored_Language.Deutsch.ToString().ToLower())
                {
                    return (Deutsch(Text_to_Convert));
                }

                // Österreich has no table of its own and reuses the German texts.
                if (Language.ToLower() == Stored_Language.Österreich.ToString().ToLower())
                {
                    return (Deutsch(Text_to_Convert));
                }

                if (Language.ToLower() == Stored_Language.English.ToString().ToLower())
                {
                    return (English(Text_to_Convert));
                }

                // Français has its own table; its entries are English texts and only its fallback
                // message is French.
                if (Language.ToLower() == Stored_Language.Français.ToString().ToLower())
                {
                    return (Français(Text_to_Convert));
                }
            }
            catch (Exception)
            {
            }

            // An unrecognised name and a caught exception both end here with this same text.
            return ("Not available!");
        }

        /// <summary>
        /// French table. For example, 12 returns Add Folder, while 60 fails every test and falls
        /// through to the French error text at the end.
        /// </summary>
        private string Français(int x)
        {
            if (x == 0)
            {
                // Index 0 is the program name in every table.
                return ("xDefrag");
            }
            if (x == 1)
            {
                // Indices 1, 8, 17 and 36 are questions put to the user. Indices 2, 9, 30 and 52
                // are progress notices that end in an ellipsis.
                return ("This process may take some time do you want to start defrag now?");
            }
            if (x == 2)
            {
                return ("Analysing, please wait ...");
            }
            if (x == 3)
            {
                return ("Defrag");
            }
            if (x == 4)
            {
                return ("Filename");
            }
            if (x == 5)
            {
                return ("Filetype");
            }
            if (x == 6)
            {
                return ("Filesize");
            }
            if (x == 7)
            {
                return ("Fragments");
            }
            if (x == 8)
            {
                return ("Defrag selected file?");
            }
            if (x == 9)
            {
                return ("Defragmenting, please wait ...");
            }
            if (x == 10)
            {
                // Ends with a space so that text appended after it stays separate; 24, 25 and 49
                // follow the same pattern.
                return ("Checking for fragmentation: ");
            }
            if (x == 11)
            {
                return ("Ready");
            }
            if (x == 12)
            {
                return ("Add Folder");
            }
            if (x == 13)
            {
                return ("Select your Language");
            }
            if (x == 14)
            {
                return ("Stop");
            }
            if (x == 15)
            {
                return ("Exit");
            }
            if (x == 16)
            {
                return ("There were no Fragmented file (s) are found!");
            }
            if (x == 17)
            {
                return ("Delete previous search results?");
            }
            if (x == 18)
            {
                // Starts with a space so it stays apart from text placed before it; after a count
                // of 7 it would read 7 File(s).
                return (" File(s)");
            }
            if (x == 19)
            {
                return ("Ready for other Action");
            }
            if (x == 20)
            {
                // Indices 20 to 23 are the Yes, No, don't-show-again and Cancel captions.
                return ("Yes");
            }
            if (x == 21)
            {
                return ("No");
            }
            if (x == 22)
            {
                return ("Show this Window not again");
            }
            if (x == 23)
            {
                return ("Cancel");
            }
            if (x == 24)
            {
                return ("Defragmenting: ");
            }
            if (x == 25)
            {
                return ("Done: ");
            }
            if (x == 26)
            {
                return ("Defragmenting");
            }
            if (x == 27)
            {
                return ("Exclude");
            }
            if (x == 28)
            {
                return ("Open Folder");
            }
            if (x == 29)
            {
                // Index 29 spells out the program name rather than taking it from index 0.
                return ("CD-ROM and Network-Drives are not supported by xDefrag!");
            }
            if (x == 30)
            {
                return ("The selected Drive Defragmenting and Optimizing...");
            }
            if (x == 31)
            {
                // Indices 31 to 33 label total, free and used disk space. Only 31 ends with a
                // colon here, while the German 32 and 33 also carry one.
                return ("Disk Size Total:");
            }
            if (x == 32)
            {
                return ("Free");
            }
            if (x == 33)
            {
                return ("Used-Space");
            }
            if (x == 34)
            {
                return ("Drive is not ready, please insert a disk into the drive...");
            }
            if (x == 35)
            {
                return ("to do ...");
            }
            if (x == 36)
            {
                return ("Do you really want to cancel the defragmentation?");
            }
            if (x == 37)
            {
                return ("Progress total:");
            }
            if (x == 38)
            {
                return ("Settings");
            }
            if (x == 39)
            {
                // Indices 39 and 40 are two optimization mode names. Indices 42 to 45 are four
                // grades, running from Normal to The Best Mode.
                return ("Normal Optimization");
            }
            if (x == 40)
            {
                return ("Maximum Optimization");
            }
            if (x == 41)
            {
                return ("Turn off PC after defrag");
            }
            if (x == 42)
            {
                return ("Normal");
            }
            if (x == 43)
            {
                return ("Better");
            }
            if (x == 44)
            {
                return ("Some Better");
            }
            if (x == 45)
            {
                return ("The Best Mode");
            }
            if (x == 46)
            {
                return ("Maximum file size 4GB");
            }
            if (x == 47)
            {
                return ("Provide xDefrag in Windows-Context-Menu");
            }
            if (x == 48)
            {
                // The embedded \n\n puts a blank line between the question and the note when the
                // text is shown over several lines.
                return ("A file was found larger than 4GB, you want to defragment this?\n\nThis process may take some time!");
            }
            if (x == 49)
            {
                return ("Start Defragmentation on drive:  ");
            }
            if (x == 50)
            {
                return ("Defragmentation was canceled by User!");
            }
            if (x == 51)
            {
                return ("The defragmentation has successfully completed!");
            }
            if (x == 52)
            {
                return ("Initializing ...");
            }
            if (x == 53)
            {
                // Index 53 repeats the caption of 12 in this table, while the German table gives
                // the two indices different texts.
                return ("Add Folder");
            }
            if (x == 54)
            {
                // Starts with a space so that a name placed in front of it stays separate.
                return (" has already been added");
            }
            if (x == 55)
            {
                return ("Remove item");
            }
            // Any index outside 0 to 55, negative numbers included, ends here.
            return ("Erreur dans le fichier de langage!");
        }

        /// <summary>
        /// English table with the same index layout as the others. Apart from the fallback, it
        /// differs from the French table only in the casing of index 12.
        /// </summary>
        private string English(int x)
        {
            if (x == 0)
            {
                return ("xDefrag");
            }
            if (x == 1)
            {
                return ("This process may take some time do you want to start defrag now?");
            }
            if (x == 2)
            {
                return ("Analysing, please wait ...");
            }
            if (x == 3)
            {
                return ("Defrag");
            }
            if (x == 4)
            {
                return ("Filename");
            }
            if (x == 5)
            {
                return ("Filetype");
            }
            if (x == 6)
            {
                return ("Filesize");
            }
            if (x == 7)
            {
                return ("Fragments");
            }
            if (x == 8)
            {
                return ("Defrag selected file?");
            }
            if (x == 9)
            {
                return ("Defragmenting, please wait ...");
            }
            if (x == 10)
            {
                return ("Checking for fragmentation: ");
            }
            if (x == 11)
            {
                return ("Ready");
            }
            if (x == 12)
            {
                // Folder is lowercase here, while index 53 keeps Add Folder.
                return ("Add folder");
            }
            if (x == 13)
            {
                return ("Select your Language");
            }
            if (x == 14)
            {
                return ("Stop");
            }
            if (x == 15)
            {
                return ("Exit");
            }
            if (x == 16)
            {
                return ("There were no Fragmented file (s) are found!");
            }
            if (x == 17)
            {
                return ("Delete previous search results?");
            }
            if (x == 18)
            {
                return (" File(s)");
            }
            if (x == 19)
            {
                return ("Ready for other Action");
            }
            if (x == 20)
            {
                return ("Yes");
            }
            if (x == 21)
            {
                return ("No");
            }
            if (x == 22)
            {
                return ("Show this Window not again");
            }
            if (x == 23)
            {
                return ("Cancel");
            }
            if (x == 24)
            {
                return ("Defragmenting: ");
            }
            if (x == 25)
            {
                return ("Done: ");
            }
            if (x == 26)
            {
                return ("Defragmenting");
            }
            if (x == 27)
            {
                return ("Exclude");
            }
            if (x == 28)
            {
                return ("Open Folder");
            }
            if (x == 29)
            {
                return ("CD-ROM and Network-Drives are not supported by xDefrag!");
            }
            if (x == 30)
            {
                return ("The selected Drive Defragmenting and Optimizing...");
            }
            if (x == 31)
            {
                return ("Disk Size Total:");
            }
            if (x == 32)
            {
                return ("Free");
            }
            if (x == 33)
            {
                return ("Used-Space");
            }
            if (x == 34)
            {
                return ("Drive is not ready, please insert a disk into the drive...");
            }
            if (x == 35)
            {
                return ("to do ...");
            }
            if (x == 36)
            {
                return ("Do you really want to cancel the defragmentation?");
            }
            if (x == 37)
            {
                return ("Progress total:");
            }
            if (x == 38)
            {
                return ("Settings");
            }
            if (x == 39)
            {
                return ("Normal Optimization");
            }
            if (x == 40)
            {
                return ("Maximum Optimization");
            }
            if (x == 41)
            {
                return ("Turn off PC after defrag");
            }
            if (x == 42)
            {
                return ("Normal");
            }
            if (x == 43)
            {
                return ("Better");
            }
            if (x == 44)
            {
                return ("Some Better");
            }
            if (x == 45)
            {
                return ("The Best Mode");
            }
            if (x == 46)
            {
                return ("Maximum file size 4GB");
            }
            if (x == 47)
            {
                return ("Provide xDefrag in Windows-Context-Menu");
            }
            if (x == 48)
            {
                return ("A file was found larger than 4GB, you want to defragment this?\n\nThis process may take some time!");
            }
            if (x == 49)
            {
                // Ends with two spaces after the colon, as the German 49 does.
                return ("Start Defragmentation on drive:  ");
            }
            if (x == 50)
            {
                return ("Defragmentation was canceled by User!");
            }
            if (x == 51)
            {
                return ("The defragmentation has successfully completed!");
            }
            if (x == 52)
            {
                return ("Initializing ...");
            }
            if (x == 53)
            {
                return ("Add Folder");
            }
            if (x == 54)
            {
                return (" has already been added");
            }
            if (x == 55)
            {
                return ("Remove item");
            }


            // English fallback for any index not matched above.
            return ("Error in language file!");
        }

        /// <summary>
        /// German table, used for both Deutsch and Österreich. Its strings contain umlauts and ß,
        /// so the source file must be saved in an encoding that keeps them intact.
        /// </summary>
        private string Deutsch(int x)
        {
            if (x == 0)
            {
                return ("xDefrag");
            }
            if (x == 1)
            {
                return ("Dieser Vorgang kann einige Zeit dauern, trotzdem starten?");
            }
            if (x == 2)
            {
                return ("Analysiere, bitte warten Sie ...");
            }
            if (x == 3)
            {
                return ("Defrag");
            }
            if (x == 4)
            {
                return ("Dateiname");
            }
            if (x == 5)
            {
                return ("Dateityp");
            }
            if (x == 6)
            {
                return ("Dateigröße");
            }
            if (x == 7)
            {
                return ("Fragmente");
            }
            if (x == 8)
            {
                return ("Ausgewählte Datei Defragmentieren?");
            }
            if (x == 9)
            {
                return ("Defragmentiere, bitte warten Sie ...");
            }
            if (x == 10)
            {
                return ("Teste auf Fragmentierung: ");
            }
            if (x == 11)
            {
                return ("Bereit");
            }
            if (x == 12)
            {
                // Ends with an ellipsis, whereas 53 in this table is Hinzufügen without one.
                return ("Hinzufügen...");
            }
            if (x == 13)
            {
                return ("Sprache wählen");
            }
            if (x == 14)
            {
                return ("Stop");
            }
            if (x == 15)
            {
                return ("Beenden");
            }
            if (x == 16)
            {
                return ("Es konnten keine Fragmentierte Datei(en) gefunden werden!");
            }
            if (x == 17)
            {
                return ("Vorherige Suchergebnisse löschen?");
            }
            if (x == 18)
            {
                return (" Datei(en)");
            }
            if (x == 19)
            {
                return ("Bereit für weitere Aktion");
            }
            if (x == 20)
            {
                return ("Ja");
            }
            if (x == 21)
            {
                return ("Nein");
            }
            if (x == 22)
            {
                return ("Dieses Fenster nicht mehr Zeigen");
            }
            if (x == 23)
            {
                return ("Abbrechen");
            }
            if (x == 24)
            {
                return ("Defragmentiere: ");
            }
            if (x == 25)
            {
                return ("Erledigt: ");
            }
            if (x == 26)
            {
                return ("Defragmentieren");
            }
            if (x == 27)
            {
                return ("Ausschließen");
            }
            if (x == 28)
            {
                return ("Öffnen");
            }
            if (x == 29)
            {
                return ("CD-ROM und Netzlaufwerke werden  durch xDefrag nicht unterstützt!");
            }
            if (x == 30)
            {
                return ("Laufwerk Defragmentieren und Optimieren...");
            }
            if (x == 31)
            {
                return ("Datenträgergröße:");
            }
            if (x == 32)
            {
                // The German labels 32 and 33 carry their own colon.
                return ("Frei:");
            }
            if (x == 33)
            {
                return ("Benutzt:");
            }
            if (x == 34)
            {
                return ("Laufwerk nicht bereit, bitte legen Sie ein Datenträger in dass Laufwerk ein...");
            }
            if (x == 35)
            {
                return ("Zu erledigen...");
            }
            if (x == 36)
            {
                return ("Möchten Sie wirklich die Defragmentierung abbrechen?");
            }
            if (x == 37)
            {
                return ("Fortschritt total:");
            }
            if (x == 38)
            {
                return ("Einstellungen");
            }
            if (x == 39)
            {
                return ("Normale Optimierung");
            }
            if (x == 40)
            {
                return ("Maximale Optimierung");
            }
            if (x == 41)
            {
                return ("PC nach Defragmentierung ausschalten");
            }
            if (x == 42)
            {
                return ("Normal");
            }
            if (x == 43)
            {
                return ("Besser");
            }
            if (x == 44)
            {
                return ("Noch besser");
            }
            if (x == 45)
            {
                return ("Beste");
            }
            if (x == 46)
            {
                return ("Maximale Dateigröße 4GB");
            }
            if (x == 47)
            {
                return ("xDefrag im Windows-Kontextmenu bereitstellen");
            }
            if (x == 48)
            {
                // Has the same two-part layout with a blank line as index 48 in the other tables.
                return ("Eine Datei wurde gefunden größer als 4GB, möchten Sie diese Defragmentieren?\n\nDieser Vorgang kann einige Zeit dauern!");
            }
            if (x == 49)
            {
                return ("Starte Defragmentierung auf Laufwerk:  ");
            }
            if (x == 50)
            {
                return ("Die Defragmentierung wurde duch den Benutzer abgebrochen!");
            }
            if (x == 51)
            {
                return ("Die Defragmentierung wurde erfolgreich abgeschlossen!");
            }
            if (x == 52)
            {
                return ("Initialisiere... ");
            }
            if (x == 53)
            {
                return ("Hinzufügen");
            }
            if (x == 54)
            {
                return (" wurde bereits hinzugefügt!");
            }
            if (x == 55)
            {
                return ("Eintrag entfernen");
            }

            // German fallback; unlike the other two, it ends with three spaces.
            return ("Fehler in Sprachdatei!   ");
        }
    }
}
