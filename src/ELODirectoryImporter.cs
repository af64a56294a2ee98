/*
 * Walks a directory tree and mirrors it into the index server. ImportDirectories resolves the
 * target parent and its level, then InternalImportDir recurses through each directory, creating
 * folders, checking in new documents or adding versions. LookupItem decides whether an entry
 * already exists, first through an "ELO" alternate stream marker left by earlier runs and then
 * through an archive search; InternalImportDir writes that marker back after each entry. File
 * content goes up through checkinDocBegin, an HTTP POST in Upload to the rewritten upload URL, and
 * checkinDocEnd. Optional hooks from a compiled script.cs can change the import mode, skip items,
 * or act around checkins.
 */
using EloixClient.IndexServer;
using log4net;
using Belveza.FileImporter4ELO.Core;
using Belveza.FileImporter4ELO.Config;
using Belveza.IO.FileSystem;
using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using CSScriptLibrary;

namespace Belveza.FileImporter4ELO
{
	public partial class ELODirectoryImporter : IDisposable
	{
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Running counters shared by every recursive InternalImportDir call; they are never reset
		/// by the import itself, so they accumulate across directories.
		/// </summary>
		private long m_errorCount = 0;
		private long m_successCount = 0;
		private long m_skipCount = 0;

		/// <summary>
		/// m_totalBytes adds the length of every file that reaches the document branch, while
		/// m_processedBytes adds only newly archived files.
		/// </summary>
		private long m_processedBytes = 0;
		private long m_totalBytes = 0;

		/// <summary>
		/// Counts processed entries across the recursion so the statistics line is printed once per
		/// 100 entries, starting with the first.
		/// </summary>
		private int m_statisticsSignal = 0;

		private IXConnection m_ixConn = null;
		private IXConnIXServicePortIF_2 m_ix = null;
		private MigrationConfig m_config = null;

		// Script
		private Assembly m_scriptAssembly = null;
		/// <summary>
		/// Type and instance of the class named Script from script.cs; each hook below stays null
		/// when the script lacks a public instance method of that name, and every call site checks
		/// for null first.
		/// </summary>
		private Type m_scriptType = null;
		private object m_scriptObject = null;

		private MethodInfo m_methodAfterCheckinDocument = null;
		private MethodInfo m_methodAfterCheckinFolder = null;

		private MethodInfo m_methodBeforeCheckinDocument = null;
		private MethodInfo m_methodBeforeCheckinFolder = null;

		private MethodInfo m_methodGetImportMode = null;

		private MethodInfo m_methodImportDirFinished = null;

		/// <summary>
		/// True only when the constructor opened the connection itself; Dispose logs out only in
		/// that case, so a connection passed in by the caller stays open.
		/// </summary>
		private bool m_ownsConnection = false;

		public ELODirectoryImporter(MigrationConfig config, IXConnection ixConn = null)
		{
			// Without a supplied connection, a new one is created from the configured URL and
			// credentials, using the machine name as the client identifier.
			if (ixConn == null)
			{
				IXConnFactory ixConnFact = new IXConnFactory(config.IndexServerURL, "DirImporter", "1.0");

				m_ixConn = ixConnFact.Create(config.UserName,
									config.Password,
									Environment.MachineName, string.Empty);

				m_ix = m_ixConn.Ix;
				m_ownsConnection = true;
			}
			else
			{
				m_ixConn = ixConn;
				m_ix = ixConn.Ix;
			}
			m_config = config;

			// The script file is fixed to script.cs in AppDomainExchange.ConfigPath; a missing
			// file makes construction fail with FileNotFoundException.
			if (config.EnableScriptingFeature)
			{
				string sourceCodeFile = Path.Combine(AppDomainExchange.ConfigPath, "script.cs");

				if (!File.Exists(sourceCodeFile))
				{
					// No object is returned to dispose, so a connection opened above is logged out.
					if (m_ownsConnection)
						m_ixConn.Logout();
					throw new FileNotFoundException("Script file does not exist", sourceCodeFile);
				}

				log.DebugFormat("Trying to load script file: {0}", sourceCodeFile);

				m_scriptAssembly = CSScript.LoadFile(sourceCodeFile);

				m_scriptType = m_scriptAssembly.GetType("Script", false);

				// Without a class Script the import runs without hooks.
				if (m_scriptType == null)
				{
					log.ErrorFormat("Cannot find class Script in script");
					return;
				}

				// The Script constructor receives the configuration and the connection, so hooks
				// can use the same session as the importer.
				m_scriptObject = Activator.CreateInstance(m_scriptType, config, m_ixConn);

				BindingFlags bf = BindingFlags.Instance | BindingFlags.Public;

				m_methodBeforeCheckinDocument = m_scriptType.GetMethod("BeforeCheckinDocument", bf);
				m_methodBeforeCheckinFolder = m_scriptType.GetMethod("BeforeCheckinFolder", bf);

				m_methodAfterCheckinFolder = m_scriptType.GetMethod("AfterCheckinFolder", bf);
				m_methodAfterCheckinDocument = m_scriptType.GetMethod("AfterCheckinDocument", bf);

				m_methodGetImportMode = m_scriptType.GetMethod("GetImportMode", bf);

				m_methodImportDirFinished = m_scriptType.GetMethod("AfterImportDirFinished", bf);
			}
		}

		/// <summary>
		/// Points an upload URL at the configured server: everything up to and including "/ix?" is
		/// replaced by IndexServerURL plus "?", so "&lt;host&gt;/ix?vid=1" becomes
		/// "&lt;IndexServerURL&gt;?vid=1". URLs without "/ix?", or an empty IndexServerURL, are
		/// returned unchanged.
		/// </summary>
		private string changeIxUploadUrl(string uploadUrl)
		{
			if (!string.IsNullOrEmpty(m_config.IndexServerURL))
			{
				string iup = uploadUrl;

				string stringToReplace = "/ix?";

				if (iup.IndexOf(stringToReplace) != -1)
				{
					iup = iup.Substring(iup.IndexOf(stringToReplace) + stringToReplace.Length);

					iup = m_config.IndexServerURL + "?" + iup;
				}
				return iup;
			}
			else
			{
				return uploadUrl;
			}
		}

		public string Upload(string uploadUrl, string fileName)
		{
			return Upload(uploadUrl, fileName, null);
		}

		public string Upload(string uploadUrl, string fileName, Stream fstream)
		{
			string response = string.Empty;
			return Upload(uploadUrl, fileName, fstream, ref response);
		}

		/// <summary>
		/// Posts the stream to the upload URL and returns the server's response text, which the
		/// caller stores as the document version's uploadResult. A null stream means the file is
		/// opened here, and only then closed here.
		/// </summary>
		public string Upload(string uploadUrl, string fileName, Stream fstream, ref string md5)
		{
			string response = "";
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uploadUrl);
			HttpWebResponse fr = null;
			Stream sw = null;
			Stream str = null;
			bool fileOpenedHere = false;

			if (fstream == null)
			{
				fstream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
				fileOpenedHere = true;
			}
			try
			{
				// The content type carries the extension without its dot, and "unk" when there is
				// none: "report.pdf" is sent as "application/elodm-pdf".
				string extension = Path.GetExtension(fileName);

				if (extension == "")
					extension = "unk";
				if (extension.StartsWith("."))
					extension = extension.Substring(1);

				request.Method = "POST";
				request.ContentType = string.Format("application/elodm-{0}", extension);
				request.ContentLength = fstream.Length;

				// A timeout of -1 means the request waits without limit, since large files may
				// take long to post.
				request.Timeout = -1;
				byte[] array = new byte[1024];

				sw = request.GetRequestStream();

				int nRead = 0;

				// Copies the stream in 1024-byte chunks from its current position; a read of zero
				// ends the loop early, and the byte count check below then turns a short read into
				// an exception.
				while (fstream.Position != fstream.Length)
				{
					int nBytesRead = fstream.Read(array, 0, array.Length);
					if (nBytesRead > 0)
						sw.Write(array, 0, nBytesRead);
					else
						break;

					nRead += nBytesRead;
				}

				if (nRead != fstream.Length)
					throw new Exception("Error while uploading the file");

				// The request stream must be closed before GetResponse, which completes the POST.
				sw.Close();
				sw = null;

				fr = (HttpWebResponse)request.GetResponse();
				str = fr.GetResponseStream();

				response = string.Empty;
				// The response is read in chunks and decoded with the system default encoding.
				while (true)
				{
					int nBytesRead = str.Read(array, 0, array.Length);
					if (nBytesRead > 0)
						response += Encoding.Default.GetString(array, 0, nBytesRead);
					else
						break;
				}

				str.Close();
				str = null;
			}
			catch (Exception ex)
			{
				throw ex;
			}
			finally
			{
				if (str != null)
					str.Close();
				if (sw != null)
					sw.Close();
				if (fr != null)
					fr.Close();
				if (fstream != null && fileOpenedHere)
					fstream.Close();
				GC.Collect();
			}
			return response;
		}

		/// <summary>
		/// Only a connection created by this instance is logged out; logout errors are logged at
		/// debug level and do not propagate.
		/// </summary>
		public void Dispose()
		{
			if (m_ownsConnection)
			{
				if (m_ixConn != null)
				{
					try
					{
						m_ixConn.Logout();
						m_ixConn = null;
					}
					catch (Exception ex)
					{
						log.Debug("Error while logging out from IX: ", ex);
					}
				}
			}
		}

		/// <summary>
		/// Writes the calling method's name, source file and line to the console, taken from stack
		/// frame 1, which is the caller.
		/// </summary>
		public void DebugPrintTrace()
		{
			System.Diagnostics.StackTrace st = new System.Diagnostics.StackTrace(true);

			System.Diagnostics.StackFrame sf = st.GetFrame(1);

			Console.WriteLine("Trace " + 
				sf.GetMethod().Name + " " +
				sf.GetFileName() + ":" + sf.GetFileLineNumber() + "\n");
		}

		/// <summary>
		/// Returns the existing archive entry for a file or folder under parentId, or null. asi is
		/// passed by reference so the marker read here can be reused when InternalImportDir
		/// rewrites the alternate stream.
		/// </summary>
		protected Sord LookupItem(string parentId, Win32FileInfo fi, string extension,
			ref ELOAlternateStreamInfo asi)
		{
			Sord currentEloItem = null;

			// CACHE hit ALTERNATE STREAM
			if (m_config.CacheConfig.DuplicateCheckMode.HasFlag(DuplicateCheckMode.CACHE))
			{
				try
				{
					// The marker lives in an alternate data stream named "ELO" on the file itself;
					// its stored Guid is checked out directly, and a deleted entry counts as not
					// found, as does a marker that can't be read or checked out (logged below).
					Win32AlternateStream aelo = fi.GetAlternateStream("ELO");

					if (aelo.Exists)
					{
						using (FileStream fs = aelo.OpenRead())
						{
							asi = ELOAlternateStreamInfo.FromStream(fs);
						}
						if (log.IsInfoEnabled)
							log.InfoFormat("Found alternate stream for file {0} with sord id {1}.", fi.FullName, asi.Guid);

						currentEloItem = m_ix.checkoutSord(asi.Guid, EditInfoC.mbSordLean, LockC.NO).sord;

						if (currentEloItem.deleted)
						{
							currentEloItem = null;
						}
					}
				}
				catch (Exception ex)
				{
					log.Warn("Could not look up the ELO marker of " + fi.FullName + ": ", ex);
				}
			}

			// SEARCH
			if (currentEloItem == null && m_config.CacheConfig.DuplicateCheckMode.HasFlag(DuplicateCheckMode.SEARCH))
			{
				FindInfo findInfo = new FindInfo();
				SordZ sordZ = new SordZ(291L);

				findInfo.findChildren = new FindChildren();
				findInfo.findChildren.parentId = parentId;

				findInfo.findByIndex = new FindByIndex();
				findInfo.findByIndex.exactName = true;
				findInfo.findByIndex.name = fi.Name;
				findInfo.findOptions = new FindOptions();
				findInfo.findOptions.wildcards = string.Empty;

				findInfo.findOptions.searchMode = SearchModeC.ONE_TERM;

				findInfo.findByType = new FindByType();

				// Files are resolved by checking out an FSPATH path made of the parent id and the
				// full file name, so only an entry under that exact parent matches; any failure
				// means not found.
				if (!(fi is Win32DirInfo))
				{
					// preserve original window to prevent upload of the same file with
					// the same name but with a different file extension

					sordZ.bset |= 18014398509481984L;

					findInfo.findByIndex.name = Path.GetFileNameWithoutExtension(fi.Name);
					findInfo.findByType.typeDocuments = true;

					string path = string.Format("FSPATH[{0}]:/{1}", parentId, fi.Name);

					try
					{
						EditInfo ei = m_ix.checkoutSord(path, new EditInfoZ(0, sordZ), LockC.NO);
						currentEloItem = ei.sord;
					}
					catch (Exception ex)
					{
						currentEloItem = null;
					}
				}
				else
				{
					// Folders are found by an exact-name search among the parent's children,
					// restricted to structure entries and fetched in pages of 100.
					findInfo.findByType.typeStructures = true;

					FindResult fr = m_ix.findFirstSords(findInfo, 100, sordZ);

					int offset = 0;

					while (true)
					{
						if (fr.sords != null && fr.sords.Length > 0)
						{
							foreach (Sord sord in fr.sords)
							{
								// Names are compared case-insensitively; the first match ends the
								// page loop, and the outer loop stops because currentEloItem is
								// then set.
								if (string.Compare(sord.name, findInfo.findByIndex.name, true) == 0)
								{
									bool exactMatch = true;

									if (!(fi is Win32DirInfo))
									{
										exactMatch = false;

										if (sord.docVersion != null)
										{
											string docextension = sord.docVersion.ext;

											if (!docextension.StartsWith("."))
												docextension = "." + docextension;

											if (string.Compare(extension, docextension, true) == 0)
											{
												exactMatch = true;
												currentEloItem = sord;
											}
										}
									}
									else
									{
										currentEloItem = sord;
									}
									if (exactMatch)
										break;
								}
							}
							// offset is the running count of results already read, passed to
							// findNextSords to request the next page.
							offset += fr.sords.Length;
						}

						if (fr.moreResults && currentEloItem == null)
							fr = m_ix.findNextSords(fr.searchId, offset, 100, sordZ);
						else
							break;
					}
					m_ix.findClose(fr.searchId);
				}
			}



			return currentEloItem;
		}

		/// <summary>
		/// Processes every entry of one directory and recurses into subdirectories. levelId is the
		/// folder type given to new folders here, initialLevelId the level of the import root, and
		/// folders the full configured list used for exclusion checks. Each entry has its own
		/// try/catch, so a failing entry is logged and the loop continues.
		/// </summary>
		protected void InternalImportDir(Win32DirInfo dirInfo, string parentId, int levelId, int initialLevelId,
			Folder[] folders, string relativeFolderPath)
		{
			log.DebugFormat("ELODirectoryImporter::InternalImportDir() entering");

			if (dirInfo == null)
				throw new ArgumentException("dirInfo parameter is null");

			if (parentId == null)
				throw new ArgumentException("parentId parameter is null");

			if (m_config == null)
				throw new InvalidOperationException("Config member is null. Cannot continue");

			if (m_ix == null)
				throw new InvalidOperationException("IndexServer internal link is null. Cannot continue");

			if (log.IsDebugEnabled)
				log.DebugFormat("FullName := " + dirInfo.FullName);

			Win32FileInfo[] items = dirInfo.GetItems();

			if (items == null)
				throw new InvalidOperationException("dirInfo::GetItems() is null");

			if (log.IsDebugEnabled)
				log.DebugFormat("SubItems Count := {0}", items.Length);

			foreach (Win32FileInfo fileEntry in items)
			{
				try
				{
					if (fileEntry == null)
					{
						log.WarnFormat("Empty FileInfo in array");
						continue;
					}

					log.DebugFormat("Processing element {0} ...", fileEntry.FullName);

					if (!string.IsNullOrEmpty(fileEntry.Extension))
					{
						// An entry with the extension ".throwerror" raises an exception, which the
						// per-entry catch below logs.
						if (fileEntry.Extension == ".throwerror")
						{
							log.WarnFormat("Throwing an error threw DEBUG mode");
							throw new InvalidOperationException("Invalid extension error");
						}
					}

					// The context is shared with every hook for this entry; Depth is the distance
					// from the import root, so entries of the root directory get 0.
					ScriptContext context = new ScriptContext();
					context.FileInfo = fileEntry;
					context.FileName = fileEntry.FullName;
					context.Level = levelId;
					context.Depth = levelId - initialLevelId;
					context.IXConnect = m_ix;
					string id = string.Empty;

					string extension = fileEntry.Extension;

					// Files without an extension and, unless ImportZeroByteFilesWith1Byte is set,
					// empty files are counted as skipped; folders pass both checks.
					if (string.IsNullOrEmpty(extension) && !(fileEntry is Win32DirInfo))
					{
						log.InfoFormat("Skipping file {0} - no extension present", fileEntry.FullName);
						m_skipCount++;
						continue;
					}

					if (!(fileEntry is Win32DirInfo) && fileEntry.Length == 0 &&
						!m_config.ImportZeroByteFilesWith1Byte)
					{
						log.InfoFormat("Skipping file {0} - Empty files are not supported by ELO", fileEntry.FullName);
						m_skipCount++;
						continue;
					}

					FileType ft = null;

					// When file types are configured, every entry, folders included, is looked up
					// by name, and an entry with no matching type or with ImportMode.Skip is
					// skipped.
					if (m_config.FileTypes.Count > 0)
					{
						ft = m_config.FileTypes.FindByName(fileEntry.Name);

						if (ft == null || ft.ImportMode == ImportMode.Skip)
						{
							if (ft != null && ft.ImportMode == ImportMode.Skip)
								log.InfoFormat("Skipping file {0} - File extension {1} marked as skipped.", fileEntry.FullName, extension);
							else
								log.InfoFormat("Skipping file {0} - File type for extension {1} is missing.", fileEntry.FullName, extension);

							m_skipCount++;
							continue;
						}
					}
					else // add dummy file type to set default attributes in case none are defined
					{
						// Without configured types, every file is treated as MakeVersion.
						ft = new FileType() { Extensions = "*", ImportMode = ImportMode.MakeVersion };
					}

					context.FileType = ft;

					ImportMode impMode = ft.ImportMode;

					// allow archiving script to override the import process
					// the script can change the import mode for each document
					if (m_methodGetImportMode != null)
					{
						// The script's GetImportMode result replaces the file type's mode for this
						// entry only.
						impMode = (ImportMode)m_methodGetImportMode.Invoke(
							m_scriptObject, new object[] { context });

						if (impMode == ImportMode.Skip)
						{
							log.InfoFormat("Skipping file {0} - Script method dynamic eval.", fileEntry.FullName);
							m_skipCount++;
							continue;
						}
					}

					ELOAlternateStreamInfo asi = null;

					Sord foundSord = LookupItem(parentId, fileEntry, extension, ref asi);
					
					// An existing entry supplies the id; its in-memory name is aligned with the
					// file name without extension and is written back only if this sord is checked
					// in later, as on the versioning path.
					if (foundSord != null)
					{
						id = foundSord.guid;
                        
						if (foundSord.name != Path.GetFileNameWithoutExtension(fileEntry.FullName))
						{
							foundSord.name = Path.GetFileNameWithoutExtension(fileEntry.FullName);
						}
					}

                    if (fileEntry is Win32DirInfo)
                    {
                        // Check if there is an entry in the excluded folder list

                        bool excludeFolder = false;

                        // A folder is excluded when a configured Folder with Exclude set has the
                        // same path, compared case-insensitively; an excluded folder is neither
                        // created nor descended into.
                        foreach (Folder folder in folders)
                        {
                            if (string.Compare(folder.Path,fileEntry.FullName,true) == 0)
                            {
                                if (folder.Exclude)
                                {
                                    excludeFolder = true;
                                    break;
                                }
                            }
                        }

                        if (!excludeFolder)
                        {
                            // An empty id means the lookup found nothing, so a new folder is
                            // created with the current level as its type: under a parent of type
                            // 2, top-level folders get type 3 and their subfolders type 4.
                            if (string.IsNullOrEmpty(id))
                            {
                                EditInfo ei = m_ix.createSord(parentId, "1", EditInfoC.mbSordLean);
                                Sord sord = ei.sord;
                                SordZ mbZ = SordC.mbLean;

                                sord.name = fileEntry.Name;
                                sord.type = levelId;

                                context.Sord = sord;
                                context.DocVersion = null;

                                int new_id = 0;

                                if (m_scriptObject != null && m_methodBeforeCheckinFolder != null)
                                {
                                    ResultCode active = (ResultCode)m_methodBeforeCheckinFolder.Invoke(
                                        m_scriptObject, new object[] { context });

                                    // A Skip result from BeforeCheckinFolder moves to the next
                                    // entry without creating the folder, recursing into it or
                                    // counting a skip.
                                    if (active == ResultCode.Skip)
                                    {
                                        continue;
                                    }
                                }

                                // When a hook filled in a description, an extra bit is added to
                                // the checkin mask.
                                if (!string.IsNullOrEmpty(sord.desc))
                                    mbZ.bset |= 2097152L;

                                new_id = m_ix.checkinSord(sord, mbZ, LockC.NO);
                                id = new_id.ToString();
                                foundSord = sord;

                                context.SordId = new_id;

                                if (m_scriptObject != null && m_methodAfterCheckinFolder != null)
                                {
                                    m_methodAfterCheckinFolder.Invoke(
                                        m_scriptObject, new object[] { context });
                                }

                                log.InfoFormat("New folder {0} created with id {1}", fileEntry.Name, id);
                            }

                            // Recurses with either the found entry's guid or the new object id as
                            // parent, one level deeper, with the relative path extended by the
                            // folder name and a backslash.
                            InternalImportDir((Win32DirInfo)fileEntry, id, levelId + 1, initialLevelId,
                                folders, relativeFolderPath + fileEntry.Name + "\\");

                            // AfterCheckinFolder runs a second time after the subtree is imported,
                            // with AfterImport set; an existing folder gets only this call.
                            context.AfterImport = true;

                            if (m_scriptObject != null && m_methodAfterCheckinFolder != null)
                            {
                                m_methodAfterCheckinFolder.Invoke(
                                    m_scriptObject, new object[] { context });
                            }
                        }
                    }
					else
					{
						m_totalBytes += fileEntry.Length;

						if (string.IsNullOrEmpty(id))
						{
							Stream stream = null;
							string url = null;

							try
							{
								// The document mask comes from the file type, then the global
								// configuration, and falls back to "0".
								string strDocMask = "0";
								// Wenn kein Dokumentenmaske angegeben wird bzw. nicht vorhanden
								if (!string.IsNullOrEmpty(ft.DocMask))
									strDocMask = ft.DocMask;
								else if (!string.IsNullOrEmpty(m_config.DocMask))
									strDocMask = m_config.DocMask;

								EditInfoZ ecz = EditInfoC.mbSordDoc;

								EditInfo ei = m_ix.createDoc(parentId,
											strDocMask,
											string.Empty,
											ecz);

								Sord sord = ei.sord;
								SordZ mbz = ecz.sordZ;

								if (sord.details == null)
									sord.details = new SordDetails();

								// Each import mode sets its own archivingMode value; UpdateAlways
								// and KeepFirst also add bit 16 to the checkin mask, and any other
								// mode leaves both unchanged.
								switch (impMode)
								{
									case ImportMode.MakeVersion:
										sord.details.archivingMode = 2001;
										break;
									case ImportMode.UpdateAlways:
										sord.details.archivingMode = 2000;
										mbz.bset |= 16L;
										break;
									case ImportMode.KeepFirst:
										sord.details.archivingMode = 2002;
										mbz.bset |= 16L;
										break;
									default:
										// Invalid mode
										break;
								}

								sord.name = Path.GetFileNameWithoutExtension(fileEntry.Name);
								sord.type = 254;

								// The file's last write time, formatted as a 14-digit stamp, is
								// stored as the sord's XDate; later runs compare it with the file
								// to decide whether to version.
								sord.XDateIso = fileEntry.LastWriteTime.ToString("yyyyMMddHHmmss");

								ei.document.docs = new DocVersion[1];
								ei.document.docs[0] = new DocVersion();
								ei.document.docs[0].ext = extension;
								ei.document.docs[0].version = "1.0";

								context.Sord = sord;
								context.DocVersion = ei.document.docs[0];

								// Stores the file name with its extension in the object key
								// ELO_FNAME, since the sord name drops the extension.
								context.SetObjKey(51, "ELO_FNAME", Path.GetFileName(fileEntry.Name));

								if (m_scriptObject != null && m_methodBeforeCheckinDocument != null)
								{
									ResultCode active = (ResultCode)m_methodBeforeCheckinDocument.Invoke(
										m_scriptObject, new object[] { context });

									// A skipped document is counted; the finally block still runs
									// but has no stream to dispose yet.
									if (active == ResultCode.Skip)
									{
										m_skipCount++;
										continue;
									}
								}

								if (!string.IsNullOrEmpty(sord.desc))
									mbz.bset |= 2097152L;

								// checkinDocBegin returns the document with the upload URL; the
								// upload response must be stored in uploadResult before
								// checkinDocEnd completes the checkin.
								Document document = m_ix.checkinDocBegin(ei.document);

								stream = null;

								// An empty file that got this far is uploaded as a single space
								// byte, because the server does not accept empty content.
								if (fileEntry.Length == 0)
									stream = new MemoryStream(new byte[] { (byte)' ' });
								else
									stream = fileEntry.OpenRead();

								// upload file, url follows pattern
								//http://<server>:<port>/ix?vid=<vid>&ticket=<ticket>&si=<sessionId>
								string uploadResult = Upload(
									url = changeIxUploadUrl(document.docs[0].url),
									fileEntry.FullName, stream);

								document.docs[0].uploadResult = uploadResult;

								document = m_ix.checkinDocEnd(sord, mbz, document, LockC.NO);

								id = sord.guid;
								foundSord = sord;

								if (m_scriptObject != null && m_methodAfterCheckinDocument != null)
								{
									m_methodAfterCheckinDocument.Invoke(
										m_scriptObject, new object[] { context });
								}

								// Counters change only after checkinDocEnd succeeded; any
								// exception above lands in the catch, which counts an error
								// instead.
								if (log.IsInfoEnabled)
									log.InfoFormat("File " + fileEntry.FullName +
												" archived with object id " + document.objId);
								m_successCount++;
								m_processedBytes += fileEntry.Length;
								ErrorWarningStatistics.ProcessCount++;
							}
							catch (Exception ex)
							{
								if (log.IsErrorEnabled)
								{
									log.Error("Error while archiving file " + fileEntry.FullName + ": ", ex);
									// Only the part of the upload URL before '?' is logged, which
									// keeps the ticket and session parameters out of the log.
									log.Error("Upload-URL: " + (url != null && url.IndexOf('?') >= 0
										? url.Substring(0, url.IndexOf('?')) : url));

								}
								m_errorCount++;
								ErrorWarningStatistics.ErrorCount++;
							}
							finally
							{
								if (stream != null)
									stream.Dispose();
							}
						}
						else
						{
							// With KeepFirst, an entry already in the archive is left as it is and
							// only logged.
							if (impMode == ImportMode.KeepFirst)
							{ 
								log.InfoFormat("Skipping file {0} - Already in archive with id: {1} and is read only",
									fileEntry.FullName, id);
							}
							else
							{
								DateTime? eloXDate = null;

								// XDate may be stored as an 8-digit date or a 14-digit date and
								// time; both are parsed as local time, and an empty XDate leaves
								// no value, which leads to the skip branch.
								if (!string.IsNullOrEmpty(foundSord.XDateIso))
								{
									if (foundSord.XDateIso.Length == 8)
										eloXDate = DateTime.ParseExact(foundSord.XDateIso, 
											"yyyyMMdd", null, System.Globalization.DateTimeStyles.AssumeLocal);
									else
										eloXDate = DateTime.ParseExact(foundSord.XDateIso, 
										"yyyyMMddHHmmss", null,
										System.Globalization.DateTimeStyles.AssumeLocal);
								}
								
								// Version / Update things

								if (eloXDate.HasValue &&
									DateUtils.CompareNoSeconds(eloXDate.Value,fileEntry.LastWriteTime) != 0)
								{
									if (log.IsInfoEnabled)
										log.InfoFormat("Versioning/updating file {0}, Sord := {3} - Last write times differ: {1} <> {2} ({4} <-> {5})",
											fileEntry.FullName, eloXDate.Value, fileEntry.LastWriteTime, foundSord.guid,
											eloXDate.Value.Kind, fileEntry.LastWriteTime.Kind);

									try
									{
										EditInfo ei = m_ix.checkoutDoc(foundSord.guid, null, EditInfoC.mbDocument, LockC.NO);

										Document doc = ei.document;
										doc.docs = new DocVersion[1];
										doc.docs[0] = new DocVersion();

										doc.docs[0].ext = extension;
										// The version label is "1." plus the current history
										// count, so an entry with histCount 3 gets "1.3".
										doc.docs[0].version = "1." + foundSord.histCount;

										foundSord.XDateIso = fileEntry.LastWriteTime.ToString("yyyyMMddHHmmss");

										doc = m_ix.checkinDocBegin(doc);
										// This path uploads through the connection's own Upload
										// method rather than this class's, again after rewriting
										// the URL.
										doc.docs[0].uploadResult = m_ixConn.Upload(
											changeIxUploadUrl(doc.docs[0].url), fileEntry.FullName);

										m_ix.checkinDocEnd(foundSord, SordC.mbLean, doc, LockC.NO);
									}
									catch (Exception ex)
									{
										// A failed version is logged only; the counters stay
										// unchanged.
										if (log.IsErrorEnabled)
											log.Error(string.Format("Error versioning/updating file {0}/{1}: ", 
											fileEntry.FullName, foundSord.guid), ex);
									}
								}
								else
								{
									m_skipCount++;
									log.InfoFormat("skipping file {0} - Already in archive with id: {1} (XDate := {2} = {3})",
										fileEntry.FullName, id, eloXDate, fileEntry.LastWriteTime);
								}
							}
						}
					}

					// Write alternate stream
					if (m_config.CacheConfig.DuplicateCheckMode.HasFlag(DuplicateCheckMode.CACHE)
						&& foundSord != null)
					{
						DateTime tmpDT = fileEntry.LastWriteTime;

						if (asi == null)
							asi = new ELOAlternateStreamInfo();

						asi.Guid = foundSord.guid;
						asi.MD5 = null;
						asi.LastWriteTime = fileEntry.LastWriteTime;
						asi.Type = foundSord.type;

						using (FileStream fs =
							fileEntry.GetAlternateStream("ELO").OpenWrite())
						{
							asi.Save(fs);
						}
						// Writing the alternate stream can change the file's last write time;
						// restoring it keeps the next run's XDate comparison from seeing a change
						// that came from the marker.
						fileEntry.LastWriteTime = tmpDT;
					}

					// Update Util
					if (AppDomainExchange.StatisticsOn && (m_statisticsSignal % 100 == 0))
					{
						// Statistics line on standard error: "S", successes, errors, skips, total
						// bytes, processed bytes, joined with "|".
						Console.Error.WriteLine(
							string.Join("|", 
							  new string[] { "S", m_successCount.ToString(),
								m_errorCount.ToString(), m_skipCount.ToString(),
								m_totalBytes.ToString(), m_processedBytes.ToString() }));
						m_statisticsSignal = 0;
					}
					m_statisticsSignal++;
				}
				catch (Exception ex)
				{
					log.Error("Could not process file " + fileEntry.FullName + ": ", ex);
				}
			}
			// Printed at the end of every directory, nested ones included, so the final counts
			// always appear even when fewer than 100 entries followed the last periodic line.
			if (AppDomainExchange.StatisticsOn)
			{
				// bugfix at the end to ensure the right count
				Console.Error.WriteLine(
							string.Join("|", 
							  new string[] { "S", m_successCount.ToString(),
								m_errorCount.ToString(), m_skipCount.ToString(),
								m_totalBytes.ToString(), m_processedBytes.ToString() }));
				m_statisticsSignal = 0;
			}
			log.DebugFormat("ELODirectoryImporter::InternalImportDir() leaving");
		}

		/// <summary>
		/// The counters can be read and reset from outside; the import itself only adds to them.
		/// </summary>
		public long ErrorCount
		{
			get
			{
				return m_errorCount;
			}
			set
			{
				m_errorCount = value;
			}
		}

		public long SuccessCount
		{
			get
			{
			   return m_successCount;
			}
			set
			{
				m_successCount = value;
			}
		}

		public long SkipCount
		{
			get
			{
				return m_skipCount;
			}
			set
			{
				m_skipCount = value;
			}
		}

		/// <summary>
		/// Imports a single directory, then calls the script's AfterImportDirFinished hook once
		/// with an empty context; ImportDirectories alone does not call that hook.
		/// </summary>
		public void ImportDirectory(string dirName, string parentId)
		{
			ImportDirectories(new Folder[] { new Folder(dirName) }, parentId);

            if (m_methodImportDirFinished != null && m_scriptObject != null)
            {
                ScriptContext context = new ScriptContext();

                m_methodImportDirFinished.Invoke(m_scriptObject, new object[] { context });
            }
        }

		/// <summary>
		/// Resolves and checks the target parent once, then imports each configured folder not
		/// marked Exclude under it. When the parent can't be read or has a rejected type, nothing
		/// is imported and only a log line records it.
		/// </summary>
		public void ImportDirectories(Folder[] folders, string parentId)
		{
			int nextLevel = 1; 

			bool goOn = false;

			// if parent id is a logical back path starting with ¶ we add ARCPATH: to the path so ELO implicitly resolves it
			if (parentId.StartsWith("¶"))
				parentId = "ARCPATH:" + parentId;

			try
			{
				log.InfoFormat("Trying to get information from parentid {0} ...", parentId);

				EditInfo ei = m_ix.checkoutSord(parentId, EditInfoC.mbSordLean, LockC.NO);

				Sord parentSord = ei.sord;

				// Parent types of 254 or above, the value new documents get, are rejected, except
				// 9999, whose children start again at level 1; any other type t gives new
				// top-level folders type t + 1.
				if (parentSord.type >= 254 && parentSord.type != 9999)
				{
					log.ErrorFormat("ParentID is of wrong type: " + parentSord.type);
				}
				else
				{
					log.InfoFormat("ParentID type is " + parentSord.type);

					if (parentSord.type == 9999)
						nextLevel = 1;
					else
						nextLevel = parentSord.type + 1;

					goOn = true;

					// From here on the parent is addressed by its guid, so the FSPATH lookups in
					// LookupItem use a stable id instead of the path that was passed in.
					parentId = parentSord.guid;
				}
			}
			catch (Exception ex)
			{
				log.Error("Cannot access parent id for insertion operation: ", ex);
			}

			if (goOn)
			{
				for (int i = 0; i < folders.Length; i++)
				{
					if (!folders[i].Exclude)
					{
						Win32DirInfo dirInfo = new Win32DirInfo(folders[i].Path);
						InternalImportDir(dirInfo, parentId, nextLevel, nextLevel, folders, "\\");
					}
				}
			}
			else
			{
				log.InfoFormat("Import operation stopped due to previous errors");
			}
		}
	}
}
