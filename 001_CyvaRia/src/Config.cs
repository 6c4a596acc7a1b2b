/*
 * Wraps an XML document whose root element is Configuration as a settings store backed by a file.
 * The constructor resolves the file path, creates its directory if needed, and then calls the
 * private Load. Load leaves a root element in memory even when the file is missing or invalid, so
 * the indexers can always query under it. Values sit either directly under the root or one level
 * down under a category element. The indexers read and write them, Get converts them to typed
 * values, and BuildHash flattens them into a dictionary. Writes stay in memory unless AutoSave is
 * on or Save is called, and ReadOnly makes both the setters and Save throw.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using System.IO;

namespace CyvaRia {


    // Primary class for general purpose use with reading XML config files
    public class Config {
        
        // Const
        const string rootElement = "Configuration";


        // Instance variables
        XmlDocument document = new XmlDocument();        
        /// <summary>
        /// Reads return the text as stored until a case is chosen.
        /// </summary>
        ReturnCaseEnum returnCase = ReturnCaseEnum.UNCHANGED;
        /// <summary>
        /// Full file path resolved by the constructor. Save and the parameterless Load always use
        /// it, while LoadDefault reads another file but leaves this as the save target.
        /// </summary>
        string path;
        /// <summary>
        /// True only after a file was parsed with the expected root element. A freshly created
        /// file, a fallback root or a missing default file all leave it false.
        /// </summary>
        bool isLoaded = false;
        bool autosave = false;
        bool readOnly = false;


        // Instance const-accessor properties
        public ReturnCaseEnum ReturnCase {
            get => returnCase;
            set => returnCase = value;
        }

        public string ConfFilePath => path;

        public bool IsLoaded => isLoaded;
        
        public bool AutoSave {
            get => autosave;
            set => autosave = value;
        }

        public bool ReadOnly {
            get => readOnly;
            // Turning read-only on also turns autosave off. Turning it off again does not restore
            // autosave.
            set {
                readOnly = value;
                if (readOnly) {
                    autosave = false;
                }
            }
        }



        // User conf file path
        public static string UserConf => Misc.GetUserPath("ini");


        // Constructors
        // Specify path:
        public Config(string path, bool create = true) {
            // Check file path
            if (string.IsNullOrEmpty(path)) {
                // A null or empty path falls back to <ProjectName>.ini, which has no separator and
                // so is placed by the branch below. The parameterless constructor passes create
                // false, so that file is looked for next to the executable.
                path = $"{Misc.ProjectName}.ini";
            }

            // Routing
            if (path.IndexOf(Path.DirectorySeparatorChar) == -1) { //No path
                // A bare file name goes to the user directory when the file may be created,
                // otherwise to the exe directory. The two are joined by plain concatenation, not
                // Path.Combine.
                this.path = (create ? Misc.UserDirectory : Misc.ExeDirectory) + path;
            } else {
                this.path = path;

                // Create directory
                try {
                    string dirPath = Path.GetDirectoryName(path);
                    // A path that yields no directory part is rejected. That error and any failure
                    // creating the directory are reported through Alerts.Error and then rethrown,
                    // so construction fails.
                    if (string.IsNullOrEmpty(dirPath)) {
                        throw new ArgumentException("Invalid path: " + path);
                    } else if (!Directory.Exists(dirPath)) {
                        Directory.CreateDirectory(dirPath);
                    }
                } catch (Exception ex) {
                    Alerts.Error(ex);
                    throw;
                }
            }

            // Load
            Load(this.path, create);
        }

        // Don't specify path:
        // Look for <ProjectName>.ini in the exe directory 
        public Config() : this(null, false) {
        }



        // Load conf
        bool Load(string filePath, bool create) {
            // Reset first so that a failed reload is reported as not loaded.
            isLoaded = false;
            // With create set and no file, a file holding only an empty root is written at once
            // and true is returned, while isLoaded stays false.
            if (create && !File.Exists(filePath)) {
                document.AppendChild(document.CreateElement(rootElement));
                document.Save(filePath);
                return true;
            }

            try {
                document.Load(filePath);
                // A parsed document whose root is not Configuration is discarded rather than used.
                if (document.DocumentElement != null && document.DocumentElement.Name == rootElement) {
                    isLoaded = true;
                } else {
                    document.RemoveAll();
                }
            } catch (Exception ex) {
                // Parse and IO errors are reported only at debug level, and execution continues to
                // the fallback below.
                Alerts.Debug(ex);
            }

            // Every unsuccessful path ends with an empty root in memory. The indexers and
            // BuildHash still work, but nothing from the file is available.
            if (!isLoaded) {
                document.AppendChild(document.CreateElement(rootElement));
            }

            return isLoaded;
        }



        // Load file again
        public bool Load() {
            // Rereads the resolved path without creating it. Returns whether the file parsed with
            // the expected root.
            return Load(path, false);
        }

        // Load file using builtin if not exist
        public bool LoadDefault(string defaultFile) {
            // The current content is discarded even when defaultFile turns out to be missing,
            // leaving an empty root.
            if (isLoaded) {
                document.RemoveAll();
            }

            // A missing default file leaves an empty root, so later reads return empty strings
            // instead of failing.
            if (!File.Exists(defaultFile)) {
                if (document.DocumentElement == null) {
                    document.AppendChild(document.CreateElement(rootElement));
                }
                isLoaded = false;
                return false;
            }

            // The default file is only read. Save still writes to the constructor path, so saving
            // stores the default's content there.
            return Load(defaultFile, false);
        }

        // Save file
        public bool Save() {
            // The read-only check sits outside the try, so it reaches the caller as an exception,
            // while IO failures only return false.
            if (readOnly) {
                throw new NotSupportedException("Readonly config can't be saved");
            }

            try {
                document.Save(path);
            } catch (Exception ex) {
                Alerts.Debug(ex);
                return false;
            }
            return true;
        }


        
        // Ctrl setter
        // Key: normal setter
        public string this[string key] {
            get {
                try {
                    // The key is spliced into an XPath relative to the root, so it must be a valid
                    // element name. A missing node, or an exception reported through Alerts.Error,
                    // yields an empty string, never null.
                    XmlNode node = document.SelectSingleNode($"{rootElement}/{key}");
                    if (node != null) {
                        // Case conversion applies only to the returned copy and leaves the stored
                        // text unchanged. ToLower and ToUpper use the current culture.
                        switch(returnCase) {
                            case ReturnCaseEnum.LOWER:
                                return node.InnerText.ToLower();
                            case ReturnCaseEnum.UPPER:
                                return node.InnerText.ToUpper();
                            default:
                                return node.InnerText;
                        }
                    }
                } catch (Exception ex) {
                    Alerts.Error(ex);
                }
                return "";
            }
            set {
                // Read-only is checked before the try, so the handler below cannot swallow the
                // exception.
                if (readOnly) {
                    throw new NotSupportedException("Readonly config can't be modified");
                }

                try {
                    XmlNode node = document.SelectSingleNode($"{rootElement}/{key}");
                    if (node != null) {
                        // Assigning null deletes the element, and assigning null to a missing key
                        // does nothing. Any other value overwrites the text or appends a new
                        // element under the root.
                        if(value != null) {
                            node.InnerText = value;
                        } else {
                            document.DocumentElement?.RemoveChild(node);
                        }
                    } else {
                        if (value != null) {
                            XmlElement element = document.CreateElement(key);
                            element.InnerText = value;
                            document.DocumentElement?.AppendChild(element);
                        }                            
                    }

                    // Autosave writes the whole document after each change, and the false result
                    // of a failed Save is ignored here.
                    if (autosave) {
                        Save();
                    }
                } catch (Exception ex) {
                    Alerts.Error(ex);
                }
            }
        }

        // Category & key: write for subsection
        public string this[string category, string key] {
            get {
                try {
                    // Looks up Configuration/category/key, with the same empty-string and case
                    // rules as the single-key getter.
                    XmlNode node = document.SelectSingleNode($"{rootElement}/{category}/{key}");
                    if (node != null) {
                        switch (returnCase) {
                            case ReturnCaseEnum.LOWER:
                                return node.InnerText.ToLower();
                            case ReturnCaseEnum.UPPER:
                                return node.InnerText.ToUpper();
                            default:
                                return node.InnerText;
                        }
                    }
                } catch (Exception ex) {
                    Alerts.Error(ex);
                }
                return "";
            }
            set {
                if (readOnly) {
                    throw new NotSupportedException("Readonly config can't be modified");
                }

                try {
                    XmlNode node = document.SelectSingleNode($"{rootElement}/{category}/{key}");
                    if (node != null) {
                        if (value != null) {
                            node.InnerText = value;
                        } else {                            
                            // After its key is removed, a category left with no children is
                            // removed too, so deleting its last key leaves no empty category
                            // behind.
                            XmlNode cat = document.SelectSingleNode($"{rootElement}/{category}");
                            if (cat != null) {
                                cat.RemoveChild(node);
                                if (cat.FirstChild == null) {
                                    document.DocumentElement?.RemoveChild(cat);
                                }
                            }
                        }  
                    } else {
                        if (value != null) {
                            // The category element is created on first use, so setting a key in a
                            // new category adds both elements.
                            XmlNode cat = document.SelectSingleNode($"{rootElement}/{category}");
                            if (cat == null) {
                                cat = document.CreateElement(category);
                                document.DocumentElement?.AppendChild(cat);
                            }
                            XmlElement element = document.CreateElement(key);
                            element.InnerText = value;
                            cat.AppendChild(element);                            
                        }
                    }

                    if (autosave) {
                        Save();
                    }
                } catch (Exception ex) {
                    Alerts.Error(ex);
                }
            }
        }

        
        
        // Build dictionary ctrl
        public Dictionary<string, string> BuildHash() {
            Dictionary<string, string> dict = new Dictionary<string, string>();
            // A root child counts as a category when its first child's name does not start with #.
            // Element names never do, while text and comment nodes do. For example, Db holding
            // Host x plus a top-level Port 1 give Db::Host to x and Port to 1. A later duplicate
            // name overwrites the earlier entry.
            foreach (XmlNode node in document.SelectSingleNode(rootElement)) {
                if (node.HasChildNodes && !node.FirstChild.Name.StartsWith("#")) {
                    foreach (XmlNode child in node) {
                        dict[$"{node.Name}::{child.Name}"] = child.InnerText;
                    }
                } else {
                    dict[node.Name] = node.InnerText;
                }
            }
            return dict;
        }



        // Get value with default returning
        public T Get<T>(string key, T defaultVal) {
            try {
                // The indexer's string is converted to the runtime type of the default. A missing
                // key reads as an empty string, which fails conversion, so Get("port", 8080)
                // returns 8080, while a stored "42" gives 42. A null default throws inside the try
                // and is returned as is.
                return (T)Convert.ChangeType(this[key], defaultVal.GetType());
            } catch {
                return defaultVal;
            }
        }

        // For subcategory reading
        public T Get<T>(string category, string key, T defaultVal) {
            try {
                // Same conversion and fallback as the single-key overload, but reading through the
                // category indexer.
                return (T)Convert.ChangeType(this[category, key], defaultVal.GetType());
            } catch {
                return defaultVal;
            }
        }



        // Return case enum
        public enum ReturnCaseEnum {
            /// <summary>
            /// Any value other than LOWER or UPPER returns the stored text unchanged.
            /// </summary>
            UNCHANGED = 0,
            LOWER = 1,
            UPPER = 2
        }
    }


}
