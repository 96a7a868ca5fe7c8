using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;

namespace FlpExtractor
{
    /// <summary>
    /// 6 UI languages.
    /// </summary>
    internal sealed class Loc : INotifyPropertyChanged
    {
        /// <summary>
        /// Two-letter codes in the fixed order every table row uses: index 0 is German, 1 English
        /// (the fallback), 2 Russian, 3 Spanish, 4 French, 5 Italian. To add a language, append it
        /// here, in Names and in CultureNames at the same position, and add a matching parameter to
        /// A.
        /// </summary>
        public static readonly string[] Codes = { "de", "en", "ru", "es", "fr", "it" };
        /// <summary>
        /// Display names written in each language's own spelling, aligned index for index with
        /// Codes, so a picker can show Names[i] and pass i straight to Set.
        /// </summary>
        public static readonly string[] Names = { "Deutsch", "English", "Русский", "Español", "Français", "Italiano" };
        /// <summary>
        /// Full culture names aligned with Codes; Culture builds its CultureInfo from the entry at
        /// the current index, so this array drives number and date formatting in F.
        /// </summary>
        private static readonly string[] CultureNames = { "de-DE", "en-US", "ru-RU", "es-ES", "fr-FR", "it-IT" };

        /// <summary>
        /// Maps a key to its six translations. Fill populates it once in the static constructor,
        /// and afterwards it is only read. If a key appears twice, A overwrites the earlier row.
        /// </summary>
        private static readonly Dictionary<string, string[]> Table = new Dictionary<string, string[]>();
        public static readonly Loc I = new Loc();
        /// <summary>
        /// Position of the active language in Codes, kept within 0..5: the static constructor falls
        /// back to 1 for an unknown code, and Set rejects anything outside the range.
        /// </summary>
        private static int _idx;

        /// <summary>
        /// Raised only by Set, always with the name "Item[]", so listeners re-read every indexer
        /// lookup at once rather than one key at a time.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Exposes the current position so a language picker can mark the selected entry in Names.
        /// </summary>
        public static int Index { get { return _idx; } }
        /// <summary>
        /// Code of the active language, e.g. "fr" while index 4 is active.
        /// </summary>
        public static string Code { get { return Codes[_idx]; } }
        /// <summary>
        /// Built on each access from the current index; GetCultureInfo returns a cached read-only
        /// culture, so repeated calls are cheap. For example, "ru-RU" while index 2 is active
        /// formats 1.5 as "1,5".
        /// </summary>
        public static CultureInfo Culture { get { return CultureInfo.GetCultureInfo(CultureNames[_idx]); } }

        public string this[string key] { get { return T(key); } }

        /// <summary>
        /// Returns the translation of key in the active language; it is the single lookup that the
        /// indexer and F both go through.
        /// </summary>
        public static string T(string key)
        {
            string[] row;
            // Unknown keys come back wrapped in brackets, e.g. T("foo") gives "[foo]", so a
            // missing entry shows up visibly on screen instead of throwing or rendering as empty
            // text.
            if (!Table.TryGetValue(key, out row)) return "[" + key + "]";
            // Every row comes from A with exactly six entries, and _idx stays within 0..5, so this
            // index is always in range.
            return row[_idx];
        }

        /// <summary>
        /// Looks up the current translation and fills its placeholders, formatting the arguments
        /// with the active culture. The arguments must cover the highest placeholder used in the
        /// text, or string.Format throws a FormatException; x_dur_days, for example, needs four
        /// values.
        /// </summary>
        public static string F(string key, params object[] args)
        {
            // Example: F("lcd_hours", 12.5) gives "≈ 12,5 Stunden Arbeitszeit" with German active
            // and "≈ 12.5 hours of work" with English, because Culture changes the decimal
            // separator. Placeholders may also sit at a different position per language, as in the
            // Russian "ЗНАКОВ: {0}".
            return string.Format(Culture, T(key), args);
        }

        /// <summary>
        /// The saved preference is a single two-letter code in lang.txt inside
        /// LicenseCore.AppDataDir; the path is recomputed on each access.
        /// </summary>
        private static string PrefFile
        {
            get { return Path.Combine(LicenseCore.AppDataDir, "lang.txt"); }
        }

        /// <summary>
        /// Static notification for code that is not bound to the indexer. It is raised after
        /// PropertyChanged, once per actual change of language.
        /// </summary>
        public static event Action LanguageChanged;

        /// <summary>
        /// Switches the active language and optionally remembers it. When save is true, the code is
        /// written rather than the index, and the static constructor maps that code back to a
        /// position at the next start.
        /// </summary>
        public static void Set(int index, bool save = true)
        {
            // Out-of-range values such as -1 or 6 do nothing. Choosing the already active language
            // also returns early, so there is no file write and no event.
            if (index < 0 || index >= Codes.Length || index == _idx) return;
            // The index changes before saving and before notifying, so the handlers called below
            // already see the new language through T, Code and Culture.
            _idx = index;
            if (save)
            {
                // Any I/O failure, such as a read-only folder, is swallowed. The language still
                // switches for this session; only the choice is not remembered at the next start.
                try
                {
                    // Creating the folder first lets the write succeed on a first run, before the
                    // folder exists; CreateDirectory does nothing if the folder is already there.
                    Directory.CreateDirectory(LicenseCore.AppDataDir);
                    // Overwrites the whole file with just the code, e.g. "es", with no line break;
                    // the constructor trims it on reading anyway.
                    File.WriteAllText(PrefFile, Codes[index]);
                }
                catch { }
            }
            // The delegate is copied to a local before the null check, so a handler that
            // unsubscribes between the check and the call cannot cause a null call. "Item[]" is
            // the property name that tells bindings to re-read every indexer value.
            var h = I.PropertyChanged; if (h != null) h(I, new PropertyChangedEventArgs("Item[]"));
            // Same local-copy pattern for the static event. It fires second, so text bound to the
            // indexer has already been refreshed when these handlers run.
            var l = LanguageChanged; if (l != null) l();
        }

        /// <summary>
        /// Selects a language given as a code. Null becomes "", and surrounding spaces and capitals
        /// are removed, so " RU " selects index 2. Unknown codes are ignored. Because save is
        /// false, the stored preference is left untouched and the choice lasts only for this run.
        /// </summary>
        public static void SetByCode(string code)
        {
            // Exact match against Codes after normalising, so region forms such as "en-US" find no
            // entry and leave the language unchanged.
            int i = Array.IndexOf(Codes, (code ?? "").Trim().ToLowerInvariant());
            // Goes through Set, so the same range check, same-index check and both events apply.
            if (i >= 0) Set(i, save: false);
        }

        /// <summary>
        /// Runs once, before the first use of Loc and after the static field initializers. It fills
        /// the table first so T works, then chooses the starting language without raising events or
        /// writing the file.
        /// </summary>
        static Loc()
        {
            // Must precede any lookup; until Fill has run, every T call would return the bracketed
            // key.
            Fill();
            string saved = null;
            // A missing, unreadable or empty file leaves saved as null or "", which falls through
            // to the system default below. Read errors are swallowed so a damaged preference can
            // never stop the class from loading.
            try { if (File.Exists(PrefFile)) saved = File.ReadAllText(PrefFile).Trim(); } catch { }
            // Default: the computer's UI language, else English.
            if (string.IsNullOrEmpty(saved))
                saved = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
            // The file content is lowercased before matching, so "EN" selects English.
            // TwoLetterISOLanguageName is already lowercase, e.g. "de" on a de-AT system selects
            // index 0. A code that is not in Codes, such as "ja" or garbage in the file, yields
            // -1.
            int i = Array.IndexOf(Codes, (saved ?? "").ToLowerInvariant());
            // -1 falls back to index 1, English. _idx is assigned directly instead of through Set,
            // so nothing is saved and no event fires; a preference is only stored once the user
            // picks a language.
            _idx = i >= 0 ? i : 1;
        }

        /// <summary>
        /// Registers one key; the parameter order matches Codes, so the row can be indexed by _idx.
        /// A repeated key silently replaces the earlier row, whereas Dictionary.Add would throw.
        /// </summary>
        private static void A(string key, string de, string en, string ru, string es, string fr, string it)
        {
            Table[key] = new[] { de, en, ru, es, fr, it };
        }

        /// <summary>
        /// Each call to A adds one key with its six translations, grouped by prefix for the screen
        /// or output they belong to. Entries with {0}..{3} are meant for F; the rest are read with
        /// T. Keys are case-sensitive and must match the callers' strings exactly, or T shows the
        /// bracketed key.
        /// </summary>
        private static void Fill()
        {
            A("tagline", "INFOTEXT  +  TIME WORKED ON   →   .TXT", "INFO TEXT  +  TIME WORKED ON   →   .TXT", "ТЕКСТ ПРОЕКТА  +  ВРЕМЯ РАБОТЫ   →   .TXT",
                "TEXTO INFO  +  TIEMPO TRABAJADO   →   .TXT", "TEXTE INFO  +  TEMPS TRAVAILLÉ   →   .TXT", "TESTO INFO  +  TEMPO DI LAVORO   →   .TXT");
            // Tooltip texts for the window's title-bar buttons.
            A("tip_min", "Minimieren", "Minimize", "Свернуть", "Minimizar", "Réduire", "Riduci");
            A("tip_close", "Schließen", "Close", "Закрыть", "Cerrar", "Fermer", "Chiudi");
            A("tip_info", "Kontakt & Info", "Contact & info", "Контакты и информация", "Contacto e información", "Contact et infos", "Contatti e info");
            A("tip_lang", "Sprache", "Language", "Язык", "Idioma", "Langue", "Lingua");

            // License status labels. lic_trial1 and lic_trialN are separate keys for one day and
            // for several days, so the caller chooses the key by count before formatting {0}.
            A("lic_ok", "LIZENZIERT", "LICENSED", "ЛИЦЕНЗИЯ", "CON LICENCIA", "LICENCIÉ", "CON LICENZA");
            A("lic_trial1", "TESTVERSION · 1 TAG", "TRIAL · 1 DAY", "ПРОБНАЯ ВЕРСИЯ · 1 ДН.", "PRUEBA · 1 DÍA", "ESSAI · 1 JOUR", "PROVA · 1 GIORNO");
            A("lic_trialN", "TESTVERSION · {0} TAGE", "TRIAL · {0} DAYS", "ПРОБНАЯ ВЕРСИЯ · {0} ДН.", "PRUEBA · {0} DÍAS", "ESSAI · {0} JOURS", "PROVA · {0} GIORNI");
            A("lic_expired", "TEST ABGELAUFEN", "TRIAL EXPIRED", "ПРОБНЫЙ ПЕРИОД ИСТЁК", "PRUEBA CADUCADA", "ESSAI EXPIRÉ", "PROVA SCADUTA");
            A("lic_tip", "Klicken: Lizenzschlüssel eingeben oder Vollversion kaufen",
                "Click: enter a license key or buy the full version",
                "Нажмите: ввести лицензионный ключ или купить полную версию",
                "Clic: introducir una clave de licencia o comprar la versión completa",
                "Cliquer : saisir une clé de licence ou acheter la version complète",
                "Clic: inserisci la chiave di licenza o acquista la versione completa");

            // Drop-zone and add buttons; the symbols in btn_files and btn_folder are part of each
            // translation, so changing an icon means editing all six strings.
            A("drop_title", "FLP-DATEIEN HIERHER ZIEHEN", "DROP FLP FILES HERE", "ПЕРЕТАЩИТЕ СЮДА ФАЙЛЫ FLP", "ARRASTRA AQUÍ ARCHIVOS FLP", "GLISSEZ ICI VOS FICHIERS FLP", "TRASCINA QUI I FILE FLP");
            A("drop_sub", "oder ganze Ordner – Stapelverarbeitung", "or whole folders – batch processing", "или целые папки – пакетная обработка",
                "o carpetas enteras – procesamiento por lotes", "ou des dossiers entiers – traitement par lots", "o intere cartelle – elaborazione in batch");
            A("btn_files", "＋  DATEIEN", "＋  FILES", "＋  ФАЙЛЫ", "＋  ARCHIVOS", "＋  FICHIERS", "＋  FILE");
            A("btn_folder", "▤  ORDNER", "▤  FOLDER", "▤  ПАПКА", "▤  CARPETA", "▤  DOSSIER", "▤  CARTELLA");

            // Option labels; several have a matching _tip key holding the longer explanation shown
            // as a tooltip.
            A("opt_title", "OPTIONEN", "OPTIONS", "ПАРАМЕТРЫ", "OPCIONES", "OPTIONS", "OPZIONI");
            A("opt_recurse", "Unterordner mit durchsuchen", "Include subfolders", "Включая вложенные папки", "Incluir subcarpetas", "Inclure les sous-dossiers", "Includi le sottocartelle");
            A("opt_backup", "Backup-/Autosave-Dateien auslassen", "Skip backup/autosave files", "Пропускать резервные копии и автосохранения", "Omitir copias de seguridad/autoguardado", "Ignorer sauvegardes et enreg. auto", "Salta backup e salvataggi automatici");
            A("opt_backup_tip", "Überspringt „Backup“-Ordner sowie Dateien mit „autosaved at“ / „overwritten at“ im Namen", "Skips “Backup” folders and files with “autosaved at” / “overwritten at” in the name",
                "Пропускает папки «Backup» и файлы с «autosaved at» / «overwritten at» в имени", "Omite carpetas «Backup» y archivos con «autosaved at» / «overwritten at» en el nombre",
                "Ignore les dossiers « Backup » et les fichiers dont le nom contient « autosaved at » / « overwritten at »", "Salta le cartelle «Backup» e i file con «autosaved at» / «overwritten at» nel nome");
            A("opt_extra", "Zusatzfelder (Titel, Genre, Autor …)", "Extra fields (title, genre, author …)", "Доп. поля (название, жанр, автор …)", "Campos extra (título, género, autor …)",
                "Champs suppl. (titre, genre, auteur …)", "Campi extra (titolo, genere, autore …)");
            A("opt_extra_tip", "Fügt Titel, Genre, Autor, Link, Startdatum und FL-Version über dem Infotext ein",
                "Adds title, genre, author, link, start date and FL version above the info text",
                "Добавляет название, жанр, автора, ссылку, дату начала и версию FL над текстом проекта",
                "Añade título, género, autor, enlace, fecha de inicio y versión de FL sobre el texto de información",
                "Ajoute titre, genre, auteur, lien, date de début et version de FL au-dessus du texte d'information",
                "Aggiunge titolo, genere, autore, link, data di inizio e versione FL sopra il testo informativo");
            A("opt_extra_locked", "Nur in der Vollversion", "Full version only", "Только в полной версии", "Solo en la versión completa", "Version complète uniquement", "Solo nella versione completa");
            A("opt_overwrite", "Fremde .txt ebenfalls überschreiben", "Also overwrite foreign .txt files", "Перезаписывать и чужие .txt", "Sobrescribir también .txt ajenos",
                "Écraser aussi les .txt étrangers", "Sovrascrivi anche i .txt non miei");
            A("opt_overwrite_tip", "Normalerweise werden nur .txt-Dateien ersetzt, die dieses Tool selbst erstellt hat", "Normally only .txt files created by this tool are replaced",
                "Обычно заменяются только .txt, созданные этой программой", "Normalmente solo se reemplazan los .txt creados por esta herramienta",
                "Normalement seuls les .txt créés par cet outil sont remplacés", "Di norma vengono sostituiti solo i .txt creati da questo strumento");

            // Queue panel labels; queue_empty_title and queue_empty_sub are the placeholder texts
            // shown while the list has no entries.
            A("queue_title", "WARTESCHLANGE", "QUEUE", "ОЧЕРЕДЬ", "COLA", "FILE D'ATTENTE", "CODA");
            A("queue_clear", "LISTE LEEREN", "CLEAR LIST", "ОЧИСТИТЬ", "VACIAR LISTA", "VIDER LA LISTE", "SVUOTA LISTA");
            A("queue_time", "TIME", "TIME", "ВРЕМЯ", "TIEMPO", "TEMPS", "TEMPO");
            A("queue_remove", "Aus Liste entfernen", "Remove from list", "Убрать из списка", "Quitar de la lista", "Retirer de la liste", "Rimuovi dalla lista");
            A("queue_empty_title", "Noch keine Projekte geladen", "No projects loaded yet", "Проекты ещё не загружены", "Aún no hay proyectos cargados", "Aucun projet chargé", "Nessun progetto caricato");
            A("queue_empty_sub", "Zieh .flp-Dateien oder Ordner links hinein – die Liste füllt sich sofort.",
                "Drag .flp files or folders in on the left – the list fills instantly.", "Перетащите файлы .flp или папки слева – список заполнится сразу.",
                "Arrastra archivos .flp o carpetas a la izquierda: la lista se llena al instante.", "Glissez des fichiers .flp ou des dossiers à gauche – la liste se remplit aussitôt.",
                "Trascina file .flp o cartelle a sinistra: l'elenco si riempie subito.");

            // Per-item status labels. st_done is identical in every row, yet it still goes through
            // the table like the others.
            A("st_loading", "LIEST …", "READING …", "ЧТЕНИЕ …", "LEYENDO …", "LECTURE …", "LETTURA …");
            A("st_ready", "BEREIT", "READY", "ГОТОВО", "LISTO", "PRÊT", "PRONTO");
            A("st_working", "SCHREIBT …", "WRITING …", "ЗАПИСЬ …", "ESCRIBIENDO …", "ÉCRITURE …", "SCRITTURA …");
            A("st_done", "TXT ✓", "TXT ✓", "TXT ✓", "TXT ✓", "TXT ✓", "TXT ✓");
            A("st_skipped", "ÜBERSPRUNGEN", "SKIPPED", "ПРОПУЩЕНО", "OMITIDO", "IGNORÉ", "SALTATO");
            A("st_error", "FEHLER", "ERROR", "ОШИБКА", "ERROR", "ERREUR", "ERRORE");

            // Detail panel strings. lcd_chars and lcd_hours take a number and lcd_started a start
            // value as {0}, all formatted with the active culture through F.
            A("lcd_time", "TIME WORKED ON", "TIME WORKED ON", "ВРЕМЯ РАБОТЫ", "TIEMPO TRABAJADO", "TEMPS TRAVAILLÉ", "TEMPO DI LAVORO");
            A("lcd_info", "INFOTEXT", "INFO TEXT", "ТЕКСТ ПРОЕКТА", "TEXTO INFO", "TEXTE INFO", "TESTO INFO");
            A("lcd_chars", "{0} ZEICHEN", "{0} CHARACTERS", "ЗНАКОВ: {0}", "{0} CARACTERES", "{0} CARACTÈRES", "{0} CARATTERI");
            A("lcd_select", "Wähle ein Projekt aus der Liste.", "Select a project from the list.", "Выберите проект из списка.",
                "Elige un proyecto de la lista.", "Choisissez un projet dans la liste.", "Scegli un progetto dall'elenco.");
            A("lcd_none", "Noch nichts geladen.", "Nothing loaded yet.", "Пока ничего не загружено.",
                "Aún no se ha cargado nada.", "Rien n'est encore chargé.", "Ancora nulla caricato.");
            A("lcd_reading", "Lese Datei …", "Reading file …", "Чтение файла …", "Leyendo archivo …", "Lecture du fichier …", "Lettura del file …");
            A("lcd_hours", "≈ {0} Stunden Arbeitszeit", "≈ {0} hours of work", "≈ {0} ч работы",
                "≈ {0} horas de trabajo", "≈ {0} heures de travail", "≈ {0} ore di lavoro");
            A("lcd_notime", "Keine Arbeitszeit in dieser Datei gespeichert.", "No work time stored in this file.", "В этом файле не сохранено время работы.",
                "Este archivo no guarda tiempo de trabajo.", "Aucun temps de travail enregistré dans ce fichier.", "Nessun tempo di lavoro salvato in questo file.");
            A("lcd_started", "gestartet {0}", "started {0}", "начат {0}", "iniciado {0}", "commencé {0}", "iniziato {0}");
            A("lcd_noinfo", "— kein Infotext in diesem Projekt —", "— no info text in this project —", "— в проекте нет текста —",
                "— este proyecto no tiene texto de información —", "— pas de texte d'information dans ce projet —", "— nessun testo informativo in questo progetto —");

            // Short unit suffixes for composing compact durations such as "3 h 12 min" in the
            // active language.
            A("short_h", "h", "h", "ч", "h", "h", "h");
            A("short_min", "min", "min", "мин", "min", "min", "min");

            // Status bar, extract button and summary line.
            A("status_ready", "Bereit.", "Ready.", "Готово к работе.", "Listo.", "Prêt.", "Pronto.");
            A("btn_extract", "EXTRAHIEREN", "EXTRACT", "ИЗВЛЕЧЬ", "EXTRAER", "EXTRAIRE", "ESTRAI");
            A("sum_tip", "Tipp: Du kannst auch .flp-Dateien direkt auf die EXE ziehen.", "Tip: you can also drag .flp files straight onto the EXE.",
                "Совет: файлы .flp можно перетащить прямо на EXE.", "Consejo: también puedes arrastrar archivos .flp directamente sobre el EXE.",
                "Astuce : vous pouvez aussi glisser des fichiers .flp directement sur l'EXE.", "Suggerimento: puoi anche trascinare i file .flp direttamente sull'EXE.");
            // sum_line takes three arguments in this order: project count, total hours and number
            // of projects with info text. The Russian row moves the text around them but keeps
            // what {0}, {1} and {2} mean.
            A("sum_line", "{0} Projekte  ·  Σ {1} h Arbeitszeit  ·  {2} mit Infotext", "{0} projects  ·  Σ {1} h work time  ·  {2} with info text",
                "Проектов: {0}  ·  Σ {1} ч работы  ·  с текстом: {2}", "{0} proyectos  ·  Σ {1} h de trabajo  ·  {2} con texto",
                "{0} projets  ·  Σ {1} h de travail  ·  {2} avec texte", "{0} progetti  ·  Σ {1} h di lavoro  ·  {2} con testo");

            // Status bar messages. Counts are handled either by separate singular and plural keys
            // (msg_saved1, msg_savedN) or by "(s)"-style endings inside one string.
            A("msg_scanning", "Durchsuche …", "Scanning …", "Поиск …", "Buscando …", "Recherche …", "Ricerca …");
            A("msg_nofiles", "Keine .flp-Dateien gefunden.", "No .flp files found.", "Файлы .flp не найдены.", "No se encontraron archivos .flp.", "Aucun fichier .flp trouvé.", "Nessun file .flp trovato.");
            A("msg_already", "Alle Dateien sind schon in der Liste.", "All files are already in the list.", "Все файлы уже в списке.",
                "Todos los archivos ya están en la lista.", "Tous les fichiers sont déjà dans la liste.", "Tutti i file sono già nell'elenco.");
            A("msg_reading", "Lese {0} Projekt(e) …", "Reading {0} project(s) …", "Чтение проектов: {0} …", "Leyendo {0} proyecto(s) …", "Lecture de {0} projet(s) …", "Lettura di {0} progetto/i …");
            A("msg_ready", "{0} Projekt(e) bereit", "{0} project(s) ready", "Готово проектов: {0}", "{0} proyecto(s) listo(s)", "{0} projet(s) prêt(s)", "{0} progetto/i pronto/i");
            A("msg_unreadable", "{0} nicht lesbar", "{0} unreadable", "не прочитано: {0}", "{0} ilegible(s)", "{0} illisible(s)", "{0} non leggibile/i");
            A("msg_cleared", "Liste geleert.", "List cleared.", "Список очищен.", "Lista vaciada.", "Liste vidée.", "Elenco svuotato.");
            A("msg_dropfirst", "Erst .flp-Dateien hineinziehen.", "Drag in some .flp files first.", "Сначала перетащите файлы .flp.", "Primero arrastra archivos .flp.", "Glissez d'abord des fichiers .flp.", "Prima trascina dei file .flp.");
            A("msg_nonereadable", "Keine lesbaren Projekte in der Liste.", "No readable projects in the list.", "В списке нет читаемых проектов.",
                "No hay proyectos legibles en la lista.", "Aucun projet lisible dans la liste.", "Nessun progetto leggibile nell'elenco.");
            A("msg_extracting", "Extrahiere  {0}", "Extracting  {0}", "Извлечение  {0}", "Extrayendo  {0}", "Extraction  {0}", "Estrazione  {0}");
            A("msg_saved1", "✓ {0} TXT-Datei gespeichert", "✓ {0} TXT file saved", "✓ Сохранён TXT: {0}", "✓ {0} archivo TXT guardado", "✓ {0} fichier TXT enregistré", "✓ {0} file TXT salvato");
            A("msg_savedN", "✓ {0} TXT-Dateien gespeichert", "✓ {0} TXT files saved", "✓ Сохранено TXT: {0}", "✓ {0} archivos TXT guardados", "✓ {0} fichiers TXT enregistrés", "✓ {0} file TXT salvati");
            A("msg_skipped", "{0} übersprungen", "{0} skipped", "пропущено: {0}", "{0} omitido(s)", "{0} ignoré(s)", "{0} saltato/i");
            A("msg_skipped_limit", "{0} übersprungen (Testlimit)", "{0} skipped (trial limit)", "пропущено: {0} (лимит пробной версии)", "{0} omitido(s) (límite de prueba)", "{0} ignoré(s) (limite d'essai)", "{0} saltato/i (limite della prova)");
            A("msg_errors", "{0} Fehler", "{0} error(s)", "ошибок: {0}", "{0} error(es)", "{0} erreur(s)", "{0} errore/i");

            // Per-item explanations shown in the queue; item_triallimit takes the per-run limit as
            // {0}.
            A("item_triallimit", "Testversion: höchstens {0} Projekte pro Durchlauf. Mit Lizenz gibt es kein Limit.",
                "Trial: at most {0} projects per run. No limit with a license.", "Пробная версия: не более {0} проектов за раз. С лицензией ограничений нет.",
                "Prueba: máximo {0} proyectos por ejecución. Con licencia no hay límite.", "Essai : {0} projets maximum par traitement. Sans limite avec une licence.", "Prova: al massimo {0} progetti per esecuzione. Con la licenza nessun limite.");
            A("item_foreign", "Es gibt bereits eine andere .txt mit diesem Namen – nicht überschrieben (Option „Fremde .txt überschreiben“).",
                "Another .txt with this name already exists – not overwritten (option “Also overwrite foreign .txt files”).",
                "Другой .txt с таким именем уже существует – не перезаписан (параметр «Перезаписывать и чужие .txt»).",
                "Ya existe otro .txt con ese nombre: no se sobrescribió (opción «Sobrescribir también .txt ajenos»).",
                "Un autre .txt du même nom existe déjà – non écrasé (option « Écraser aussi les .txt étrangers »).",
                "Esiste già un altro .txt con questo nome: non sovrascritto (opzione «Sovrascrivi anche i .txt non miei»).");
            A("item_nothing", "Weder Infotext noch Arbeitszeit vorhanden – nichts zu schreiben.",
                "Neither info text nor work time present – nothing to write.",
                "Нет ни текста проекта, ни времени работы – записывать нечего.",
                "No hay ni texto de información ni tiempo de trabajo: nada que escribir.",
                "Ni texte d'information ni temps de travail – rien à écrire.",
                "Né testo informativo né tempo di lavoro: niente da scrivere.");

            // File and folder dialog texts.
            A("dlg_files_title", "FL-Studio-Projekte wählen", "Choose FL Studio projects", "Выберите проекты FL Studio", "Elegir proyectos de FL Studio",
                "Choisir des projets FL Studio", "Scegli progetti FL Studio");
            // dlg_files_filter and act_dlg_filter use the file-dialog Filter syntax: description
            // and pattern alternate, separated by "|". Only the descriptions are translated, and
            // the patterns must stay identical in every language.
            A("dlg_files_filter", "FL Studio Projekte (*.flp)|*.flp", "FL Studio projects (*.flp)|*.flp", "Проекты FL Studio (*.flp)|*.flp",
                "Proyectos de FL Studio (*.flp)|*.flp", "Projets FL Studio (*.flp)|*.flp", "Progetti FL Studio (*.flp)|*.flp");
            A("dlg_folder", "Ordner mit .flp-Dateien wählen", "Choose a folder with .flp files", "Выберите папку с файлами .flp",
                "Elegir una carpeta con archivos .flp", "Choisir un dossier contenant des .flp", "Scegli una cartella con file .flp");

            // Parser error messages. The quoted four-character markers are literal tags from the
            // file format and stay untranslated in every row.
            A("err_notflp", "Keine gültige FL-Studio-Projektdatei (Kennung \"FLhd\" fehlt).",
                "Not a valid FL Studio project file (\"FLhd\" marker missing).", "Недопустимый файл проекта FL Studio (нет маркера \"FLhd\").",
                "No es un archivo de proyecto de FL Studio válido (falta la marca \"FLhd\").", "Fichier de projet FL Studio non valide (marqueur \"FLhd\" absent).",
                "File di progetto FL Studio non valido (manca l'indicatore \"FLhd\").");
            A("err_header", "Beschädigter Dateikopf.", "Damaged file header.", "Повреждён заголовок файла.", "Cabecera de archivo dañada.", "En-tête de fichier endommagé.", "Intestazione del file danneggiata.");
            A("err_data", "Datenblock \"FLdt\" nicht gefunden – Datei unvollständig?", "Data block \"FLdt\" not found – incomplete file?",
                "Блок данных \"FLdt\" не найден – файл неполный?", "No se encontró el bloque de datos \"FLdt\": ¿archivo incompleto?",
                "Bloc de données \"FLdt\" introuvable – fichier incomplet ?", "Blocco dati \"FLdt\" non trovato: file incompleto?");

            // x_ keys supply the wording of the output .txt, so a file's labels follow whichever
            // language is active when it is written.
            A("x_info", "Infotext", "Info text", "Информация о проекте", "Texto de información", "Texte d'information", "Testo informativo");
            A("x_time", "Time worked on", "Time worked on", "Время работы над проектом", "Tiempo trabajado", "Temps travaillé", "Tempo di lavoro");
            A("x_noinfo", "(kein Infotext vorhanden)", "(no info text present)", "(нет текста проекта)", "(sin texto de información)", "(pas de texte d'information)", "(nessun testo informativo)");
            A("x_notime", "(nicht in der Datei gespeichert)", "(not stored in the file)", "(не сохранено в файле)", "(no guardado en el archivo)", "(non enregistré dans le fichier)", "(non salvato nel file)");
            // Besides being written, this sentence is read in all six languages by AllMarkers.
            A("x_marker", "Erstellt mit .flp Extractor", "Created with .flp Extractor", "Создано в .flp Extractor", "Creado con .flp Extractor", "Créé avec .flp Extractor", "Creato con .flp Extractor");
            A("x_trial", "(Testversion)", "(trial version)", "(пробная версия)", "(versión de prueba)", "(version d'essai)", "(versione di prova)");
            // x_dur_days takes days, hours, minutes and seconds in that order; x_dur takes only
            // the last three.
            A("x_dur_days", "{0} Tage, {1} Std, {2} Min, {3} Sek", "{0} days, {1} h, {2} min, {3} s", "{0} дн., {1} ч, {2} мин, {3} сек",
                "{0} días, {1} h, {2} min, {3} s", "{0} jours, {1} h, {2} min, {3} s", "{0} giorni, {1} h, {2} min, {3} s");
            A("x_dur", "{0} Std, {1} Min, {2} Sek", "{0} h, {1} min, {2} s", "{0} ч, {1} мин, {2} сек", "{0} h, {1} min, {2} s", "{0} h, {1} min, {2} s", "{0} h, {1} min, {2} s");
            // The leading spaces let this text be appended directly after a duration on the same
            // line.
            A("x_total", "   (= {0} Stunden)", "   (= {0} hours)", "   (= {0} ч)", "   (= {0} horas)", "   (= {0} heures)", "   (= {0} ore)");
            A("x_project", "Projekt", "Project", "Проект", "Proyecto", "Projet", "Progetto");
            A("x_title", "Titel", "Title", "Название", "Título", "Titre", "Titolo");
            A("x_genre", "Genre", "Genre", "Жанр", "Género", "Genre", "Genere");
            A("x_author", "Autor", "Author", "Автор", "Autor", "Auteur", "Autore");
            A("x_link", "Link", "Link", "Ссылка", "Enlace", "Lien", "Link");
            A("x_started", "Gestartet", "Started", "Начат", "Iniciado", "Commencé", "Iniziato");
            A("x_fl", "FL Studio", "FL Studio", "FL Studio", "FL Studio", "FL Studio", "FL Studio");

            // Activation dialog strings; act_banner_text takes the per-run trial limit as {0}.
            A("act_caption", "AKTIVIERUNG", "ACTIVATION", "АКТИВАЦИЯ", "ACTIVACIÓN", "ACTIVATION", "ATTIVAZIONE");
            A("act_head_first", "Willkommen! Teste 14 Tage kostenlos.", "Welcome! Try it free for 14 days.", "Добро пожаловать! 14 дней бесплатно.", "¡Bienvenido! Pruébalo 14 días gratis.", "Bienvenue ! Essayez gratuitement pendant 14 jours.", "Benvenuto! Prova gratis per 14 giorni.");
            A("act_head_expired", "Dein Testzeitraum ist abgelaufen.", "Your trial period has ended.", "Пробный период закончился.", "Tu periodo de prueba ha terminado.", "Votre période d'essai est terminée.", "Il periodo di prova è terminato.");
            A("act_head_upgrade", "Vollversion freischalten", "Unlock the full version", "Разблокировать полную версию", "Desbloquear la versión completa", "Débloquer la version complète", "Sblocca la versione completa");
            A("act_sub_first", "Der Lizenzschlüssel gilt nur für einen einzigen Rechner. Nach dem Kauf schickst du die Maschinen-ID unten und bekommst deinen Schlüssel per E-Mail.",
                "A license key is valid for one computer only. When you buy, enter the machine ID below and you will receive your key by e-mail.",
                "Лицензионный ключ действует только на одном компьютере. При покупке укажите ID компьютера ниже – ключ придёт на e-mail.",
                "La clave de licencia solo vale para un ordenador. Al comprar, indica el ID de máquina de abajo y recibirás tu clave por correo.",
                "La clé de licence n'est valable que pour un seul ordinateur. À l'achat, indiquez l'ID machine ci-dessous : vous recevrez votre clé par e-mail.",
                "La chiave di licenza vale per un solo computer. All'acquisto indica l'ID macchina qui sotto e riceverai la chiave via e-mail.");
            A("act_sub_expired", "Danke fürs Ausprobieren! Mit einer Lizenz (5,99 € oder ein Betrag deiner Wahl) geht es ohne Einschränkungen weiter. Den Schlüssel bekommst du nach dem Kauf per E-Mail – er gilt für diesen Rechner.",
                "Thanks for trying it out! With a license (€5.99 or an amount of your choice) you can continue without limits. You get the key by e-mail after buying – it is valid for this computer.",
                "Спасибо, что попробовали! С лицензией (5,99 € или любая сумма) программа работает без ограничений. Ключ придёт на e-mail после покупки – он действует на этом компьютере.",
                "¡Gracias por probarlo! Con una licencia (5,99 € o el importe que quieras) puedes seguir sin límites. Recibirás la clave por correo tras la compra; vale para este ordenador.",
                "Merci d'avoir essayé ! Avec une licence (5,99 € ou le montant de votre choix), vous continuez sans limites. Vous recevez la clé par e-mail après l'achat – elle est valable pour cet ordinateur.",
                "Grazie per aver provato! Con una licenza (5,99 € o un importo a tua scelta) puoi continuare senza limiti. Dopo l'acquisto ricevi la chiave via e-mail: vale per questo computer.");
            A("act_sub_upgrade", "Trag deinen Lizenzschlüssel ein, um alle Einschränkungen der Testversion aufzuheben. Noch keinen? Über „Jetzt kaufen“ bekommst du ihn per E-Mail.",
                "Enter your license key to remove all limits of the trial. Don't have one? Use “Buy now” and you will get it by e-mail.",
                "Введите лицензионный ключ, чтобы снять все ограничения пробной версии. Нет ключа? Нажмите «Купить» – он придёт на e-mail.",
                "Introduce tu clave de licencia para quitar todos los límites de la prueba. ¿No tienes una? Con «Comprar» la recibes por correo.",
                "Saisissez votre clé de licence pour lever toutes les limites de l'essai. Pas encore de clé ? Avec « Acheter », vous la recevez par e-mail.",
                "Inserisci la chiave di licenza per togliere tutti i limiti della prova. Non ce l'hai? Con «Acquista» la ricevi via e-mail.");
            A("act_banner_title", "14 TAGE KOSTENLOS TESTEN", "TRY FREE FOR 14 DAYS", "14 ДНЕЙ БЕСПЛАТНО", "PRUEBA GRATIS 14 DÍAS", "ESSAI GRATUIT 14 JOURS", "PROVA GRATIS 14 GIORNI");
            A("act_banner_text", "Mit diesen Einschränkungen: höchstens {0} Projekte pro Durchlauf, keine Zusatzfelder. Sonst ist alles dabei.",
                "With these limits: at most {0} projects per run, no extra fields. Everything else is included.", "С ограничениями: не более {0} проектов за раз, без доп. полей. Всё остальное доступно.",
                "Con estos límites: máximo {0} proyectos por ejecución, sin campos extra. Todo lo demás está incluido.", "Avec ces limites : {0} projets maximum par traitement, sans champs supplémentaires. Tout le reste est inclus.", "Con questi limiti: al massimo {0} progetti per esecuzione, senza campi extra. Tutto il resto è incluso.");
            A("act_banner_end_title", "TEST BEENDET", "TRIAL ENDED", "ТЕСТ ЗАВЕРШЁН", "PRUEBA TERMINADA", "ESSAI TERMINÉ", "PROVA TERMINATA");
            A("act_banner_end_text", "Die Testversion läuft nur 14 Tage ab dem ersten Start.", "The trial only runs for 14 days from the first start.", "Пробная версия работает только 14 дней с первого запуска.",
                "La prueba dura solo 14 días desde el primer inicio.", "L'essai ne dure que 14 jours à partir du premier lancement.", "La prova dura solo 14 giorni dal primo avvio.");
            A("act_btn_trial", "TESTVERSION STARTEN", "START TRIAL", "НАЧАТЬ ТЕСТ", "INICIAR PRUEBA", "DÉMARRER L'ESSAI", "AVVIA LA PROVA");
            A("act_id", "DEINE MASCHINEN-ID", "YOUR MACHINE ID", "ID ВАШЕГО КОМПЬЮТЕРА", "TU ID DE MÁQUINA", "VOTRE ID MACHINE", "IL TUO ID MACCHINA");
            A("act_copy", "KOPIEREN", "COPY", "КОПИРОВАТЬ", "COPIAR", "COPIER", "COPIA");
            A("act_copied", "KOPIERT ✓", "COPIED ✓", "СКОПИРОВАНО ✓", "COPIADO ✓", "COPIÉ ✓", "COPIATO ✓");
            A("act_key", "LIZENZSCHLÜSSEL", "LICENSE KEY", "ЛИЦЕНЗИОННЫЙ КЛЮЧ", "CLAVE DE LICENCIA", "CLÉ DE LICENCE", "CHIAVE DI LICENZA");
            A("act_loadfile", "AUS DATEI LADEN …", "LOAD FROM FILE …", "ИЗ ФАЙЛА …", "CARGAR DE ARCHIVO …", "CHARGER UN FICHIER …", "CARICA DA FILE …");
            A("act_paste", "EINFÜGEN", "PASTE", "ВСТАВИТЬ", "PEGAR", "COLLER", "INCOLLA");
            A("act_quit", "BEENDEN", "QUIT", "ВЫХОД", "SALIR", "QUITTER", "ESCI");
            A("act_close", "SCHLIESSEN", "CLOSE", "ЗАКРЫТЬ", "CERRAR", "FERMER", "CHIUDI");
            A("act_buy", "JETZT KAUFEN", "BUY NOW", "КУПИТЬ", "COMPRAR", "ACHETER", "ACQUISTA");
            A("act_buy_tip", "Öffnet die Produktseite (5,99 € oder frei wählbarer Betrag)", "Opens the product page (€5.99 or pay what you want)",
                "Открывает страницу продукта (5,99 € или любая сумма)", "Abre la página del producto (5,99 € o importe libre)", "Ouvre la page du produit (5,99 € ou montant libre)", "Apre la pagina del prodotto (5,99 € o importo libero)");
            // Activation button and the dialog's error messages.
            A("act_activate", "AKTIVIEREN", "ACTIVATE", "АКТИВИРОВАТЬ", "ACTIVAR", "ACTIVER", "ATTIVA");
            A("act_err_copy", "Zwischenablage gerade nicht verfügbar – ID bitte abtippen.", "Clipboard not available right now – please type the ID.",
                "Буфер обмена недоступен – введите ID вручную.", "Portapapeles no disponible: escribe el ID a mano.", "Presse-papiers indisponible – saisissez l'ID à la main.", "Appunti non disponibili: digita l'ID a mano.");
            A("act_dlg_title", "Lizenzdatei wählen", "Choose license file", "Выберите файл лицензии", "Elegir archivo de licencia", "Choisir le fichier de licence", "Scegli il file di licenza");
            A("act_dlg_filter", "Lizenz (*.lic;*.key;*.txt)|*.lic;*.key;*.txt|Alle Dateien (*.*)|*.*",
                "License (*.lic;*.key;*.txt)|*.lic;*.key;*.txt|All files (*.*)|*.*", "Лицензия (*.lic;*.key;*.txt)|*.lic;*.key;*.txt|Все файлы (*.*)|*.*",
                "Licencia (*.lic;*.key;*.txt)|*.lic;*.key;*.txt|Todos los archivos (*.*)|*.*", "Licence (*.lic;*.key;*.txt)|*.lic;*.key;*.txt|Tous les fichiers (*.*)|*.*", "Licenza (*.lic;*.key;*.txt)|*.lic;*.key;*.txt|Tutti i file (*.*)|*.*");
            // act_err_read and act_err_browser take a detail text as {0}.
            A("act_err_read", "Datei nicht lesbar: {0}", "File not readable: {0}", "Файл не читается: {0}", "Archivo ilegible: {0}", "Fichier illisible : {0}", "File non leggibile: {0}");
            A("act_err_invalid", "Dieser Schlüssel ist ungültig oder gehört zu einem anderen Rechner.",
                "This key is invalid or belongs to a different computer.", "Ключ недействителен или принадлежит другому компьютеру.",
                "Esta clave no es válida o pertenece a otro ordenador.", "Cette clé est invalide ou appartient à un autre ordinateur.", "Questa chiave non è valida o appartiene a un altro computer.");
            A("act_err_browser", "Browser konnte nicht geöffnet werden: {0}", "Could not open the browser: {0}", "Не удалось открыть браузер: {0}",
                "No se pudo abrir el navegador: {0}", "Impossible d'ouvrir le navigateur : {0}", "Impossibile aprire il browser: {0}");
            A("act_err_trialused", "Der Testzeitraum ist auf diesem Rechner bereits abgelaufen.",
                "The trial period has already ended on this computer.", "Пробный период на этом компьютере уже закончился.",
                "El periodo de prueba ya ha terminado en este ordenador.", "La période d'essai est déjà terminée sur cet ordinateur.", "Il periodo di prova è già terminato su questo computer.");

            // Contact and about window labels; about_version takes the version text as {0}, and
            // about_openfail a detail text.
            A("about_contact", "KONTAKT", "CONTACT", "КОНТАКТЫ", "CONTACTO", "CONTACT", "CONTATTI");
            A("about_name", "NAME", "NAME", "ИМЯ", "NOMBRE", "NOM", "NOME");
            A("about_web", "WEBSITE", "WEBSITE", "САЙТ", "SITIO WEB", "SITE WEB", "SITO WEB");
            A("about_mail", "E-MAIL", "E-MAIL", "E-MAIL", "E-MAIL", "E-MAIL", "E-MAIL");
            A("about_version", "VERSION {0}", "VERSION {0}", "ВЕРСИЯ {0}", "VERSIÓN {0}", "VERSION {0}", "VERSIONE {0}");
            A("about_copymail", "E-MAIL KOPIEREN", "COPY E-MAIL", "КОПИРОВАТЬ E-MAIL", "COPIAR E-MAIL", "COPIER L'E-MAIL", "COPIA E-MAIL");
            A("about_copied", "✓ E-Mail-Adresse kopiert.", "✓ E-mail address copied.", "✓ Адрес e-mail скопирован.", "✓ Dirección de correo copiada.", "✓ Adresse e-mail copiée.", "✓ Indirizzo e-mail copiato.");
            A("about_clipfail", "Zwischenablage gerade nicht verfügbar.", "Clipboard not available right now.", "Буфер обмена сейчас недоступен.",
                "Portapapeles no disponible ahora.", "Presse-papiers indisponible pour le moment.", "Appunti al momento non disponibili.");
            A("about_openfail", "Konnte nicht geöffnet werden: {0}", "Could not be opened: {0}", "Не удалось открыть: {0}",
                "No se pudo abrir: {0}", "Impossible d'ouvrir : {0}", "Impossibile aprire: {0}");
        }

        /// <summary>
        /// The tool's marker sentence in every supported language.
        /// </summary>
        public static IEnumerable<string> AllMarkers()
        {
            // Yields the six translations lazily in Codes order, whatever the active language, so
            // a caller can match the marker in whichever language it was written. Returning an
            // iterator instead of the stored row array keeps callers from changing the table's
            // entries.
            foreach (string s in Table["x_marker"])
                yield return s;
        }
    }
}
