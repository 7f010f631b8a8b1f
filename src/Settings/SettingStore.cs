using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using System.Diagnostics;


namespace GalroRo.Interior.Settings
	{
		/// <summary>
		/// A strongly typed heirachical persistable settings store
		/// </summary>
		public class SettingStore : Setting
			{
				/// <summary>
				/// Counts edits since the last save; Save writes only while this is above zero, and
				/// a renamed unreadable file also counts so the next Save writes a fresh file.
				/// </summary>
				private int _intChangeCount;
				private DateTime _dtLastPersist;
				private readonly String _strFileName = String.Empty;

				/// <summary>
				/// Retrieve a setting store from disk
				/// </summary>
				/// <param name="strFileName">File to read</param>
				public SettingStore(String strFileName)  : this(strFileName, DateTime.Now)
					{
					}

				/// <summary>
				/// Refresh and Import pass the parent's persist time so loaded values are stamped
				/// with it rather than the current time.
				/// </summary>
				private SettingStore(String strFileName, DateTime dtLastPersist) : base(null)
					{
						_dtLastPersist = dtLastPersist;
						_intChangeCount = 0;
						_strFileName = strFileName;

						// A missing file is not an error: the store simply starts empty.
						if (File.Exists(_strFileName))
							{
								try
									{
										_Load(_strFileName);
										// Nodes read from the file are not changes.
										_intChangeCount = 0;
									}
								catch (Exception e)
									{
										// The file exists, but we can't read it
										// move the file to a new name and start again
										Children.Clear();
										String strNewName;
										int intBadNum = 0;
										// Picks the first unused name of the form
										// dir\name.setbad001, setbad002 and so on, giving up the
										// search after setbad1000.
										do
											{
												intBadNum += 1;
												strNewName = Path.Combine(Path.GetDirectoryName(_strFileName), String.Format("{0}.setbad{1:000}", Path.GetFileNameWithoutExtension(_strFileName), intBadNum));
											}
										while (File.Exists(strNewName) && intBadNum < 1000);

										// If all 1000 names are taken the bad file is left in
										// place and not counted as a change.
										if ((File.Exists(_strFileName) && (File.Exists(strNewName)) == false))
											{
												File.Move(_strFileName, strNewName);
												this._intChangeCount += 1;
											}

										Trace.Write(e);
									}
							}
					}

				/// <summary>
				/// Save changes to the file this store was read from
				/// </summary>
				public void Save()
					{
						// With no recorded changes Save does not touch the file, so an unchanged
						// store never rewrites it.
						if (_intChangeCount > 0)
							{
								_dtLastPersist = DateTime.Now;
								_Save(_strFileName);

								// Reset only after _Save returns; if writing throws, the store
								// stays dirty and a later Save tries again.
								_intChangeCount = 0;
							}
					}

				/// <summary>
				/// Add setting stores from other files
				/// </summary>
				/// <param name="strDir">Directory to import from</param>
				/// <param name="strFileMask">Type of XML files to look for</param>
				/// <param name="bOverWrite">If true replace any existing settings</param>
				/// <param name="bSave">If true save changes</param>
				/// <returns>Number of files imported</returns>
				public int Import(String strDir, String strFileMask, Boolean bOverWrite, Boolean bSave)
					{
						int intCount = 0;
						int intImported = 0;

						String[] astrFiles = Directory.GetFiles(strDir, strFileMask);
						// Files are imported in name order, so with bOverWrite set the last file
						// alphabetically wins for a shared setting.
						Array.Sort(astrFiles, StringComparer.CurrentCultureIgnoreCase);
						while (intCount < astrFiles.Length)
							{
								try
									{
										// A failing file is logged and skipped so the remaining
										// files still import.
										if (_Import(astrFiles[intCount], bOverWrite))
											{
												intImported++;
											}
									}
								catch (Exception eCaught)
									{
										Logging.Logging.WriteError("Settings importing '" + astrFiles[intCount] + "'", eCaught);
									}
								intCount += 1;
							}

						// Save is skipped when nothing imported, even if bSave is true.
						if ((bSave == true) && (intImported > 0))
							{
								this.Save();
							}

						return intImported;
					}

				/// <summary>
				/// Retrieve changes made by other applications
				/// </summary>
				/// <returns>True if a new value was found</returns>
				public Boolean Refresh()
					{
						Boolean bUpdated = false;

						// Refresh reports true whenever the file exists, whether or not any value
						// differed.
						if (File.Exists(_strFileName))
							{
								// Try and read any new changes
								var ssNew = new SettingStore(_strFileName, _dtLastPersist);
								Children.Update(ssNew.Children);
								bUpdated = true;
							}

						return bUpdated;
					}

				/// <summary>
				/// Check if any settings in this store have been modified
				/// </summary>
				/// <returns>True if any values have changed since the last save</returns>
				public Boolean IsDirty()
					{
						return _intChangeCount != 0;
					}

				private static Regex _sReValidName;
				/// <summary>
				/// Check if a name is valid
				/// </summary>
				/// <param name="strName">Name to check</param>
				/// <param name="bThrow">If true throw on failure</param>
				/// <returns>True if the name is valid</returns>
				public static Boolean CheckEntryName(String strName, Boolean bThrow)
					{
						if (_sReValidName == null)
							{
								_sReValidName = new Regex(@"^[A-Z_]([A-Z0-9_]+)?\z", RegexOptions.IgnoreCase | RegexOptions.Compiled);
							}

						if (!_sReValidName.IsMatch(strName))
							{
								if (bThrow) throw new ArgumentException("'" + strName + "' is not a valid setting name.");
								else return false;
							}

						return true;
					}

				/// <summary>
				/// Notify a value has changed
				/// </summary>
				internal void ValueChanged()
					{
						_intChangeCount += 1;
					}

				#region Data Backend

				private Boolean _Import(String strFileName, Boolean bOverWrite)
					{
						Boolean bImported = false;

						// A file that vanished after listing is not counted; an unreadable one is
						// renamed by the temporary store's constructor.
						if (File.Exists(strFileName))
							{
								SettingStore ssTemp = new SettingStore(strFileName, _dtLastPersist);
								this.Children.Add(ssTemp.Children, bOverWrite);
								bImported = true;
							}

						return bImported;
					}

				private void _Load(string strFileName)
					{
						FileStream fsIn = null;
						XmlReader xmlInput = null;
						String strCurType = null;
						Setting sLast = this;

						try
							{
								fsIn = new FileStream(strFileName, FileMode.Open, FileAccess.Read, FileShare.Read);
								xmlInput = XmlReader.Create(fsIn);

								// Skip ahead to the Settings element, then break to the main work loop
								while (xmlInput.Read())
									{
										// Everything before the first Settings element is ignored;
										// with no such element the loop reaches the end and
										// nothing loads.
										if ((xmlInput.NodeType == XmlNodeType.Element) && (xmlInput.Name == "Settings"))
											{
												break;
											}
									}

								// Read until the end of the XML sub document
								while (xmlInput.Read())
									{
										switch (xmlInput.NodeType)
											{
												case XmlNodeType.Element:
													// Each element becomes a child of the current node
													// and the new node becomes current, so nesting in
													// the XML becomes nesting in the tree.
													sLast = sLast.Children.Add(xmlInput.Name);
													strCurType = xmlInput.GetAttribute("Type");
													// An empty element has no EndElement, so it steps
													// back to its parent at once.
													if (xmlInput.IsEmptyElement) sLast = sLast.Parent;
													break;
												case XmlNodeType.EndElement:
													sLast = sLast.Parent;
													// The closing Settings tag steps above the root;
													// falling back to this keeps later nodes attached to
													// the store.
													if (sLast == null)
														{
															sLast = this;
														}
													// The type applies only to the text of its own
													// element, so it is cleared on every close.
													strCurType = null;
													break;
												case XmlNodeType.Text:
													if (sLast != null)
														sLast.Load(this._ParseValue(strCurType, xmlInput.Value), _dtLastPersist);
													break;
												case XmlNodeType.Attribute:
													break;
											}
									}
							}
						finally
							{
								if (xmlInput != null)
									{
										xmlInput.Close();

										xmlInput = null;
									}

								if (fsIn != null)
									{
										fsIn.Dispose();
										fsIn = null;
									}
							}
					}

				private void _Save(String strFileName)
					{
						FileStream fsOut = null;
						XmlWriter xmlOutput = null;

						try
							{

								XmlWriterSettings xsSettings = new XmlWriterSettings();
								xsSettings.Indent = true;
								// The stream is disposed separately in the finally block, so the
								// writer must not close it.
								xsSettings.CloseOutput = false;
								// Fragment conformance lets the Settings element be written
								// without an XML declaration.
								xsSettings.ConformanceLevel = ConformanceLevel.Fragment;

								fsOut = new FileStream(strFileName, FileMode.Create, FileAccess.Write, FileShare.Read);
								xmlOutput = XmlWriter.Create(fsOut, xsSettings);

								xmlOutput.WriteStartElement("Settings");
								LastChange = _dtLastPersist;
								this._WriteBranch(xmlOutput, this.Children);
								xmlOutput.WriteEndElement();
							}
						finally
							{
								if (xmlOutput != null)
									{
										xmlOutput.Flush();
										xmlOutput.Close();

										xmlOutput = null;
									}

								if (fsOut != null)
									{
										fsOut.Dispose();
										fsOut = null;
									}
							}
					}

				private object _ParseValue(String strTypeName, String strValue)
					{
						if ((String.IsNullOrEmpty(strTypeName) == false))
							{
								Type tyType;

								// Short names written for built-in types, e.g. "Int32", resolve as
								// System.Int32; other names are tried as given.
								tyType = Type.GetType("System." + strTypeName);
								if (tyType != null)
									{
										// Convert.ChangeType uses the current culture, so numbers
										// saved under one culture may parse differently under
										// another.
										return Convert.ChangeType(strValue, tyType);
									}

								tyType = Type.GetType(strTypeName);
								if (tyType != null)
									{
										if (tyType.IsEnum)
											{
												return Enum.Parse(tyType, strValue, true);
											}
										else
											{
												return System.ComponentModel.TypeDescriptor.GetConverter(tyType).ConvertFromInvariantString(strValue);
											}
									}
							}

						// With no or an unknown type name the raw text is kept as a string.
						return strValue;
					}

				private void _WriteBranch(XmlWriter xmlOutput, SettingCollection scSource)
					{
						Type tyType;
						TypeCode eTypeCode;
						Boolean bUseType;

						foreach (KeyValuePair<String, Setting> kvpCur in scSource)
							{
								// Every visited setting is stamped with the persist time,
								// including empty ones that are not written.
								kvpCur.Value.LastChange = _dtLastPersist;
								if (!kvpCur.Value.IsEmpty())
									{
										xmlOutput.WriteStartElement(kvpCur.Key);
										if (kvpCur.Value.HasValue())
											{
												tyType = kvpCur.Value.Value.GetType();
												bUseType = false;

												eTypeCode = Type.GetTypeCode(tyType);
												switch (eTypeCode)
													{
														// A value of this kind writes an element with no
														// text and no Type attribute.
														case TypeCode.Empty:
														case TypeCode.DBNull:
															//No val, so leave val field out
															break;
														case TypeCode.Object:
															// Enums and other non-primitive types record the
															// assembly-qualified name so _ParseValue can find
															// them with Type.GetType.
															bUseType = true;
															break;
														// Strings carry no Type attribute; on load a missing
														// type gives back a string.
														case TypeCode.String:
															xmlOutput.WriteString(kvpCur.Value.Value.ToString());
															break;
														default:
															if (tyType.IsEnum) bUseType = true;
															else
																{
																	// Primitive values store only the TypeCode name,
																	// e.g. "Int32", which _ParseValue prefixes with
																	// "System.".
																	xmlOutput.WriteAttributeString("Type", eTypeCode.ToString());
																	xmlOutput.WriteString(kvpCur.Value.Value.ToString());
																}
															break;
													}

												if (bUseType == true)
													{
														xmlOutput.WriteAttributeString("Type", tyType.AssemblyQualifiedName);
														// The converter's invariant text is what _ParseValue
														// reads back.
														xmlOutput.WriteString(System.ComponentModel.TypeDescriptor.GetConverter(tyType).ConvertToInvariantString(kvpCur.Value.Value));
													}
											}

										if (kvpCur.Value.IsBranch())
											{
												_WriteBranch(xmlOutput, kvpCur.Value.Children);
											}

										xmlOutput.WriteEndElement();
									}
							}
					}

				#endregion
			}
	}
