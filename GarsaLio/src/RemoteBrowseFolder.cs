/*
 * Drives a dialog that browses a remote or local folder tree through a RemoteBrowsing object,
 * either to pick a source or destination folder or, in retrieve mode, to tick folders and files to
 * retrieve. The tree is filled lazily: EnumerateFolders stores a node's raw path in
 * RemoteBrowsing.rawPathToLoad and starts EnumFolders, and the enumFoldersFinished handler built
 * in runBrowser reads that path back to find the node, merge the listing into its children and
 * mark it listed. An InitialPath becomes a queue of path segments, and each completion pops one
 * segment and lists the matching child, so the tree descends to that folder and selects it.
 * RemoteBrowsing must be assigned before the form is shown, because OnShown starts the first
 * listing; Cleanup closes the connection and releases the name-mapping database opened in retrieve
 * mode.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using GarsaLio.GalvoNix;
using System.Runtime.InteropServices;
using System.IO;

namespace GarsaLio
{
    public partial class RemoteBrowseFolder : System.Windows.Forms.Form
    {
		/// <summary>
		/// Set once the form has been shown; until then SelectedPath returns the stored value
		/// instead of reading the tree, and OnRemoteBrowsingChanged does not start a listing.
		/// </summary>
		private bool formDisplayed;
		/// <summary>
		/// Completion handler created by runBrowser during construction, so it already exists when
		/// the RemoteBrowsing setter subscribes it.
		/// </summary>
		private EnumFoldersFinishedEventHandler enumFoldersFinished;
		/// <summary>
		/// Path segments still to descend toward InitialPath; each listing completion dequeues one,
		/// and null means no descent is in progress.
		/// </summary>
		private Queue<string> initialPathQueue;
		private bool isSource;
		private bool isArchivedBrowse;
		private bool allowNewFolder;
		private bool allowAllFiles;
		private bool isRetrieveMode;
		private bool willTrySSL;
		/// <summary>
		/// When true the tree is rooted above the home folder; OnShown also switches it on when
		/// InitialPath does not lie under the home folder.
		/// </summary>
		private bool browseEntireHost;
		
		/// <summary>
		/// Name-mapping database state opened by SetCurrentNameMappings, read by
		/// GetNameMappingsForNodePath and released and zeroed by Cleanup; a version above zero
		/// marks it as open.
		/// </summary>
		IntPtr _nameMappingToc = IntPtr.Zero;
		Int32 _nameMappingVersion = 0;
		UInt32 _nameMappingHandle = 0;

		/// <summary>
		/// Database file path passed to rbww_open_db_file; in retrieve mode it has to be assigned
		/// before the form is shown, since OnShown opens the database then.
		/// </summary>
		public String _tmpNDBPath = null;

		// desination folder
		private string selectedPath;
		/// <summary>
		/// Raw path of the tree's root node; listing completions strip this prefix from raw paths
		/// to get the node names to walk.
		/// </summary>
		private string browserRootPath;
		private string initialPath;

		/// <summary>
		/// Home folder reported by InitRemoteHome; when the whole host is browsed it becomes the
		/// default descent target.
		/// </summary>
		private string homeFolderPath;

		#region Constructor
		/// <summary>
		/// Both modes only build the completion handler here; no listing starts until OnShown, by
		/// which time RemoteBrowsing must be assigned.
		/// </summary>
		public RemoteBrowseFolder(bool isSrc, bool isArc, bool alwNewFl, bool alwFiles, bool isRetr, bool trySSL, bool browseEntire) {
			
			isSource = isSrc;
			isArchivedBrowse = isArc;
			allowNewFolder = alwNewFl;
			allowAllFiles = alwFiles;
			isRetrieveMode = isRetr;
			willTrySSL = trySSL;
			browseEntireHost = browseEntire;

			InitializeComponent();
			LocalizeForm();
			btnOk.Enabled = false;
			if(AppGlobals.MyAppDataFolder.Length > 1)
				Icon = new System.Drawing.Icon(AppGlobals.MyAppDataFolder + "notebook.ico");

			// Retrieve mode shows check boxes for choosing what to retrieve and hides the
			// description; browse mode hides the retrieve-only controls instead.
			if(isRetrieveMode) {
				tvwFolders.CheckBoxes = true;
				lblDescription.Visible = false;

				
				
				retrieveBrowse();
			} else {
				lblRetrieveTarget.Visible = false;
				btnChangeRetrieveFolder.Visible = false;
				btnUncheckAll.Visible = false;
				generalBrowse();
			}
		}
		#endregion

		#region Overridden

		/// <summary>
		/// Loads Name Mappings for a directory
		/// </summary>
		/// <param name="pathToLoad">directory loaded</param>
		/// <returns>>pointer to native name mappings data</returns>
		public IntPtr GetNameMappingsForNodePath(String pathToLoad) {
			IntPtr nameMappings_Ptr = IntPtr.Zero;
			if (String.IsNullOrEmpty(pathToLoad)) {
				return IntPtr.Zero;
			}

			// The path goes into the local or the remote argument depending on isLocal(), the
			// other being null; the database handle, table and version come from
			// SetCurrentNameMappings.
			int ld = WrapperBase.rbwwe_get_name_mappings_for_path(
				IntPtr.Zero, remoteBrowsing.isLocal() ? pathToLoad : null, remoteBrowsing.isLocal() ? null : pathToLoad,
				this._nameMappingToc, this._nameMappingHandle, this._nameMappingVersion,
				ref nameMappings_Ptr);

			// Any other result yields IntPtr.Zero, which the caller still passes on to the
			// per-entry lookup.
			if(ld == WrapperBase.AASTRUE) {
				return nameMappings_Ptr;
			} 

			return IntPtr.Zero;
		}

		public void SetCurrentNameMappings() {
			// Opens the database only once; Cleanup resets the version to zero so a later call
			// reopens it.
			if (this._nameMappingVersion > 0) {
				return;
			}
			WrapperBase.rbww_open_db_file(IntPtr.Zero, this._tmpNDBPath, 0, ref this._nameMappingHandle, ref this._nameMappingVersion, ref this._nameMappingToc, 3600);
		}

		public void Cleanup() {
			// The closing message and the CloseConnection call happen only when a temporary host
			// is set.
			bool closeConnection = (RemoteBrowsing._tmpHost != null);
			showStatusText("");
			if (closeConnection) {
				String rss = GarsaLio.Properties.Resources.CloseConnectionToText + remoteBrowsing._tmpHost;
				showStatusText(rss);
			}
			btnCancel.Enabled = false;
			btnOk.Enabled = false;
			if (closeConnection) {
				remoteBrowsing.CloseConnection();
			}
			if (this._nameMappingHandle > 0) {
				WrapperBase.rbww_close_file(this._nameMappingHandle);
			}
			// Fields are zeroed after release so a second Cleanup skips the close and free calls
			// and SetCurrentNameMappings can reopen.
			this._nameMappingHandle = 0;
			if (this._nameMappingToc != IntPtr.Zero) {				
				WrapperBase.free_rbc_data_buffer(ref this._nameMappingToc);
			}
			this._nameMappingToc = IntPtr.Zero;
			this._nameMappingVersion = 0;
		}
		#endregion

		#region PublicMethods

		/// <summary>
		/// Filled by InitRemoteHome in OnShown; when only the home folder is browsed, the root
		/// contents are taken from the home contents.
		/// </summary>
		IntPtr homeFolderContents = IntPtr.Zero;
		IntPtr rootFolderContents = IntPtr.Zero;
		
		public void generalBrowse() {
			runBrowser();
		}

		public void retrieveBrowse() {
			runBrowser();
		}
		/// <summary>
		/// loads one level at a time...
		/// </summary>
		private void runBrowser() {
            // Runs after each listing: finds the tree node for rawPathToLoad, merges the returned
            // entries into its children, then either continues an InitialPath descent or expands
            // the node.
            enumFoldersFinished = (object sender, EnumFoldersFinishedEventArgs e) =>
            {
				bool localFileBrowse = remoteBrowsing.isLocal();

                // A communication error is shown only once: Handled is set afterwards so a later
                // pass over the same exception skips the message.
                if (e.Exception != null && e.Exception is RemoteCommunicationException) {
                    RemoteCommunicationException ex = (RemoteCommunicationException)e.Exception;
                    if (!ex.Handled) {
                        MessageBox.Show(this, string.Format(Properties.Resources.RemoteLogin_Exception, ex.ErrorCode, ex.Message));
                    }
                    ex.Handled = true;
                }

                AATreeNode parentNode = null;
                string rawpathToLoad = remoteBrowsing.rawPathToLoad; // for correct name mappings we need this raw

				// Trailing slashes are trimmed, except for the root "/", so the path matches
				// RawFullPath values, which are built without one; "/home/u/" becomes "/home/u".
				if (!rawpathToLoad.Equals("/")) {
					rawpathToLoad = rawpathToLoad.TrimEnd(new char[1] { '/' });
				}

                IntPtr nameMappings_Ptr = GetNameMappingsForNodePath(rawpathToLoad);

                // Listing of the root while browsing the whole host: if no deeper InitialPath is
                // pending, the home folder becomes the target, which the setter turns into queued
                // segments.
                if (browseEntireHost && rawpathToLoad.Equals(BrowserRootPath)) {
                    // home folder, so set parentNode to root node
                    if (InitialPath == null || InitialPath.Length <= BrowserRootPath.Length) {
                        if (homeFolderPath != null && homeFolderPath.Length > rawpathToLoad.Length) {
                            InitialPath = homeFolderPath;
                        }
                    }
                    parentNode = ((AATreeNode)tvwFolders.Nodes[0]);
                } else {
                    string[] subArray = null;

                    // check provvided raw pathToLoad whether it matches tvwFolders.Nodes[0]
                    // if so, rootNode IS parentNode, no need to iterate though tree
                    if (rawpathToLoad.Equals(BrowserRootPath)) {
                        subArray = new string[0];
                        parentNode = (AATreeNode)tvwFolders.Nodes[0];
                    } else {
                        // if match not found, descend path, by path members until descent fails or tree exhausts
                        string path = null;
                        // With root "/home/u" and raw path "/home/u/a/b", the remainder "/a/b" is
                        // trimmed to "a/b" and split into ["a","b"]; local paths use backslashes
                        // instead.
                        int bl = BrowserRootPath.Length;
                        path = rawpathToLoad.Substring(bl);

                        if (localFileBrowse) {
                            if (path.StartsWith("\\")) {
                                path = path.Substring(1, path.Length - 1);
                            }
                            if (path.EndsWith("\\")) {
                                path = path.Substring(0, path.Length - 1);
                            }
                            subArray = path.Split(new char[1] { '\\' });
                        } else {
                            if (path.StartsWith("/")) {
                                path = path.Substring(1, path.Length - 1);
                            }
                            if (path.EndsWith("/")) {
                                path = path.Substring(0, path.Length - 1);
                            }
                            subArray = path.Split(new char[1] { '/' });
                        }

                        // Starts at the root (i = -1), then looks each segment up by node Name;
                        // once a lookup returns null the loop stops, leaving parentNode null so
                        // the listing is dropped.
                        for (int i = -1; i < subArray.Length && (i == -1 || parentNode != null); i++) {
                            if (i == -1) {
                                parentNode = (AATreeNode)tvwFolders.Nodes[0];
                            } else {
                                parentNode = (AATreeNode)parentNode.Nodes[subArray[i]];
                            }
                        }

                    }
                }

                if (parentNode != null) {
                    // Every existing child starts as obsolete; children matched by the listing are
                    // taken off this list and the rest are removed afterwards, which normally also
                    // removes the placeholder child.
                    List<AATreeNode> obsoleteTreeNodes = new List<AATreeNode>();
                    List<String> aadFiles = new List<string>();
                    List<AATreeNode> dirNodes = new List<AATreeNode>();

                    foreach (AATreeNode tn in parentNode.Nodes) {
                        obsoleteTreeNodes.Add(tn);
                    }

                    // A completion with no lists changes nothing in the tree and ends any descent.
                    if (e.AllFiles == null && e.Folders == null) {
                        // parentNode.Tag is not set to true on this path.
                        initialPathQueue = null;
                        imgAnimation.Visible = false;
                        Cursor.Current = Cursors.Default;
                        return;
                    }

                    // Retrieve mode lists every entry so files can be ticked; browse mode lists
                    // folders only. .aad files become no nodes but are kept for pairing with
                    // folders below.
                    foreach (GalvoNix.ApiStructureBase.RbcFileInfo fi in (isRetrieveMode ? e.AllFiles : e.Folders) as List<Object>) {
                        if (isRetrieveMode) {
                            String itFileExt = Path.GetExtension(fi.rbww_file_name);
                            if (itFileExt.Equals(".aad")) {
                                aadFiles.Add(fi.rbc_file_name);
                                continue;
                            }
                        }
                        // Existing children are matched by rbww_file_name through the node-Name
                        // key lookup.
                        AATreeNode childTreeNode = (AATreeNode)parentNode.Nodes[fi.rbww_file_name];

                        if (childTreeNode == null) {
                            UInt64 pointerSize = 0;

                            childTreeNode = new AATreeNode();
                            // A new child inherits the parent's check state, so the contents of a
                            // ticked folder arrive ticked.
                            childTreeNode.Checked = parentNode.Checked;

                            // Remote nodes are named by the remote file name when given, else
                            // rbc_file_name; this name keys path walking and the name-mapping
                            // lookup, while Text shows rbww_file_name.
                            String name = localFileBrowse ? fi.rbww_file_name : (fi.rbc_remote_file_name != null ? fi.rbc_remote_file_name : fi.rbc_file_name);
                            childTreeNode.Name = name;
                            childTreeNode.Text = fi.rbww_file_name;

                            if (isRetrieveMode) {
                                IntPtr displayName = IntPtr.Zero, fileSizeString = IntPtr.Zero;
                                WrapperBase.rbe_find_name_mapping_in_buf(IntPtr.Zero, nameMappings_Ptr, name, ref displayName, ref fileSizeString, ref pointerSize);

                                // The mapping's Unicode string is preferred over the ANSI display
                                // name; with neither, Text stays rbww_file_name.
                                if (fileSizeString != IntPtr.Zero) {
                                    childTreeNode.Text = Marshal.PtrToStringUni(fileSizeString);
                                } else if (displayName != IntPtr.Zero) {
                                    childTreeNode.Text = Marshal.PtrToStringAnsi(displayName);
                                }
                            }

                            if (fi.rbc_filetype == ApiStructureBase.RbcFileType.Directory) {
                                string p = null;
                                // A directory entry with no name is skipped entirely and never
                                // added to the tree.
                                if (name == null) {
                                    continue;
                                }
                                if (localFileBrowse) {
                                    p = Path.Combine(rawpathToLoad, name);
                                } else {
                                    // Remote paths join with "/" without doubling it at the root:
                                    // "/" and "a" give "/a", "/home" and "a" give "/home/a".
                                    if (rawpathToLoad.Equals("/")) {
                                        p = rawpathToLoad + name;
                                    } else {
                                        p = rawpathToLoad + "/" + name;
                                    }
                                }
                                childTreeNode.RawFullPath = p;

                                childTreeNode.SelectedImageKey = "folder_open";
                                childTreeNode.ImageKey = "folder_closed";
                                childTreeNode.Tag = false; // flags whether node was already enumerated
                                dirNodes.Add(childTreeNode);


                                // Placeholder child makes the expand glyph appear; expanding fires
                                // BeforeExpand, which sees Tag false and lists this folder.
                                AATreeNode childNode = new AATreeNode();
                                childNode.Name = "dummyNode";
                                childTreeNode.Nodes.Add(childNode);

                                childTreeNode.isLeaf = false;
                            }

                            parentNode.Nodes.Add(childTreeNode);
                        } else {
                            obsoleteTreeNodes.Remove(childTreeNode);
                        }
                    }

                    // if browsing retrieve enumeration
                    // pair .aad filenames w/ folders
                    if (isRetrieveMode) {
                        // Pairs each folder with the first .aad file whose second-to-last
                        // dot-separated part equals the folder Name: for folder "d1", "x.d1.aad"
                        // splits into three parts and matches. Names with fewer than three parts
                        // are ignored.
                        foreach (AATreeNode dirNode in dirNodes) {
                            String dirName = dirNode.Name;
                            foreach (String fileName in aadFiles) {
                                String[] fileNameComponents = fileName.Split(new char[1] { '.' });
                                if (fileNameComponents.Length > 2) {
                                    String crcName = fileNameComponents[fileNameComponents.Length - 2];
                                    if (crcName.Equals(dirName)) {
                                        dirNode.dirFileName = fileName;
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    foreach (AATreeNode obsoleteNode in obsoleteTreeNodes) {
                        parentNode.Nodes.Remove(obsoleteNode);
                    }

                    // Marks the node as listed so BeforeExpand does not list it again.
                    parentNode.Tag = true;
                }

                if (initialPathQueue != null) {
                    // A path no longer in the tree ends the descent.
                    if (initialPathQueue.Count > 0 && parentNode != null) {
                        // Expanding here does not list the node again because Tag was just set;
                        // the next child is then listed, and its completion continues the descent.
                        string nextNodeName = initialPathQueue.Dequeue();
                        if (!parentNode.IsExpanded) {
                            parentNode.Expand();
                        }
                        AATreeNode newInitNode = parentNode.childNodeWithName(nextNodeName);
                        if (newInitNode != null) {
                            EnumerateFolders(newInitNode);
                        } else {
                            // The segment is not in the tree: the descent ends with the deepest
                            // node reached selected.
                            tvwFolders.SelectedNode = parentNode;
                            initialPathQueue = null;
                            imgAnimation.Visible = false;
                        }
                    } else {
                        // Descent finished or its node was not found: an empty SelectedPath falls
                        // back to the remote home directory before the last node reached is
                        // selected.
                        if (string.IsNullOrEmpty(selectedPath)) {
                            if (RemoteBrowsing.remoteHomeDir != null) {
                                SelectedPath = RemoteBrowsing.remoteHomeDir;
                            }
                        }

                        tvwFolders.SelectedNode = parentNode;
                        initialPathQueue = null;
                        imgAnimation.Visible = false;
                    }
                } else {
                    // A plain expand-triggered listing: just show the node's new children.
                    imgAnimation.Visible = false;
                    if (parentNode != null && !parentNode.IsExpanded) {
                        parentNode.Expand();
                    }
                }
                Cursor.Current = Cursors.Default;
            }; // end enumFoldersFinished
        }

		protected override void OnShown(EventArgs e) {
			base.OnShown(e);
			this.formDisplayed = true;
			// Lets the form paint before the blocking connection work below.
			Application.DoEvents();
			
			if (isRetrieveMode) {
				// Retrieve mode keeps the path RemoteBrowsing already holds as its home directory
				// and makes no InitRemoteHome call.
				remoteBrowsing.remoteHomeDir = this.remoteBrowsing.rawPathToLoad;
				if (formDisplayed) {
					EnumerateFolders(null);
				}
				// Opens the name-mapping database that the completion handler uses to label nodes.
				SetCurrentNameMappings();
				return;
			}
			
			
			String rss = Options.ConnectingTo + remoteBrowsing._tmpHost;
			showStatusText(rss);
			string pth = null;

			// A result of zero or below counts as failure: the message adds any text from the
			// error buffer and the dialog closes.
			int ld = remoteBrowsing.InitRemoteHome(browseEntireHost, ref pth, ref homeFolderContents, ref rootFolderContents);
			if (ld <= 0) {
				// in case of error call show error box
				String emsg = "Could not connect to " + RemoteBrowsing._tmpUser + "@" + RemoteBrowsing._tmpHost;
				String addtlMsg = remoteBrowsing.ErrorBuffer.ErrorMessage;
				if(!string.IsNullOrEmpty(addtlMsg)) {
				    emsg = emsg + ": " + addtlMsg;
				}
				MessageBox.Show(emsg);

				Close();
				return;
			}
			this.homeFolderPath = pth;
			// An InitialPath outside the home folder switches to browsing the whole host so the
			// path stays reachable from the root.
			if (!browseEntireHost && !string.IsNullOrEmpty(InitialPath)) {
				int cmpx = WrapperBase.rbc_is_parent_path(pth, InitialPath);
				if (cmpx != WrapperBase.AASTRUE) {
					browseEntireHost = true;
				}
			}

			int offset = 0;

			if (!string.IsNullOrEmpty(pth)) {
				offset = pth.Length;
			}

			// Home-only browsing roots the tree at the home folder.
			if (!browseEntireHost) {
				
				this.browserRootPath = pth;
				this.rootFolderContents = this.homeFolderContents;
				RemoteBrowsing.rawPathToLoad = this.browserRootPath;

				// Reassigning InitialPath reruns its setter now that BrowserRootPath is set,
				// rebuilding the queue relative to the home folder; a path no longer than the home
				// path is dropped. With home "/home/u", "/home/u/a/b" queues ["a","b"].
				if (!string.IsNullOrEmpty(this.InitialPath)) {
					int ipl = this.initialPath.Length;
					if (ipl <= offset) {
						this.InitialPath = null;
					} else {
						string initpth = this.initialPath;
						this.InitialPath = initpth;
					}
				}
				
			}
			// Builds a fresh root node and starts the first listing.
			EnumerateFolders(null);
		}
		
		private void LocalizeForm() {
			if (isRetrieveMode) {
				btnRetrieveAll.Text = Properties.Resources.RemoteFolderBrowse_Retrieve_all;
				btnOk.Text = Properties.Resources.RemoteFolderBrowse_Retrieve;
				btnUncheckAll.Text = GarsaLio.Properties.Resources.RemoteBrowse_UncheckAll;
				btnChangeRetrieveFolder.Text = Properties.Resources.ChangeRetrieveFolder;
				lblRetrieveTarget.Text = String.Format(Properties.Resources.RetrieveingTo, frmMain.appDelegate.CurrentConfig.RetrieveFolder);
			} else {
				btnRetrieveAll.Text = Properties.Resources.RemoteFolderBrowse_NewFolder;
				btnOk.Text = Properties.Resources.Button_Ok;
			}
			btnCancel.Text = Properties.Resources.Button_Cancel;

			// btnRetrieveAll is shared: it reads "retrieve all" in retrieve mode and "new folder"
			// otherwise, and is hidden when picking a source.
			btnRetrieveAll.Visible = !isSource;

			Text = Properties.Resources.RemoteFolderBrowse_Title;
			
			lblDescription.Text = string.Format(Properties.Resources.RemoteFolderBrowse_Description, isSource ? Properties.Resources.Source : Properties.Resources.Destination);
		}

		private void btnOk_Click(object sender, System.EventArgs e) {
			if (!isRetrieveMode) {
				// Picking the root as a source needs a Yes confirmation.
				bool isRoot = (tvwFolders.SelectedNode == tvwFolders.Nodes[0]);
				if (isSource) {
					if (isRoot) {
						DialogResult res = MessageBox.Show(Properties.Resources.SourceRootFolderWarning, "Alert", MessageBoxButtons.YesNo);
						if (res != DialogResult.Yes) {
							return;
						}
					}
				}
			}
			// Buttons are disabled before the blocking work so they cannot be clicked again while
			// DoEvents pumps messages.
			btnOk.Enabled = false;
			btnCancel.Enabled = false;
			btnRetrieveAll.Enabled = false;
			btnUncheckAll.Enabled = false;

			showStatusText("Starting Retrieve!");
			Application.DoEvents();
			Application.DoEvents();
			// if in retrieve mode, we need remote connection to get highlighted .aa folders
			// so we can only cleanup here ( well it DOES work any other way with only clientHandle closed, 
			// but this is the right place to close down).
			if (isRetrieveMode) {
				if (!RetrieveSelectedFiles()) {
					// Nothing was checked: the dialog stays open for a choice.
					btnCancel.Enabled = true;
					btnRetrieveAll.Enabled = true;
					btnUncheckAll.Enabled = true;
					return;
				} else {
					// Cleanup comes only after a successful retrieve, as it closes the connection
					// and the name-mapping database.
					Cleanup();
				}
			}
			// Setting DialogResult closes the modal dialog with OK.
			DialogResult = DialogResult.OK;
		}

		private void btnCancel_Click(object sender, System.EventArgs e) {
			// Aborts any listing in progress, then closes the dialog and releases the connection
			// and name mappings.
			RemoteBrowsing.AbortEnumFolder();
			DialogResult = DialogResult.Cancel;
			Cleanup();
		}

		/// <summary>
		/// Returns the raw path of the selected node, falling back to the root node, or null for an
		/// empty tree.
		/// </summary>
		public string FullRemotePath() {
			if (tvwFolders.Nodes.Count > 0) {
                AATreeNode rootNode = (AATreeNode)tvwFolders.Nodes[0];
                AATreeNode selectedNode = (AATreeNode)tvwFolders.SelectedNode;

                if (selectedNode == null) {
                    return rootNode.RawFullPath;
                }

                return selectedNode.RawFullPath;
            }
            return null;
		}

		public string BrowserRootPath {
			get { return browserRootPath; }
			set { browserRootPath = value; }
		}

		public string InitialPath {
			get { return initialPath; }
			set {
				this.initialPath = value;
				// Null or empty stores the value but leaves any existing queue as it is.
				if (string.IsNullOrEmpty(value)) {
					return;
				}

				string[] subArray = null;
				if (value.Trim() == "/") {
					subArray = new string[0];
				} else {
					string trimPth = value.Trim();
					// BrowserRootPath.Length is read here, so the root must be set before a path
					// other than "/" is assigned; the prefix is stripped only when the root is
					// longer than one character.
					int bl = BrowserRootPath.Length;
					if (bl > 1) {
						trimPth = trimPth.Substring(bl);
					}
					if (trimPth.StartsWith("/")) {
						trimPth = trimPth.Substring(1);
					}
					if (trimPth.EndsWith("/")) {
						trimPth = trimPth.Substring(0, trimPth.Length - 1);
					}

					subArray = trimPth.Split(new char[1] { '/' });
				}
						
				// Blank segments from doubled slashes are dropped: "a//b" queues ["a","b"]; "/"
				// gives an empty queue.
				initialPathQueue = new Queue<string>();
				foreach (string subpth in subArray) {
					if (!string.IsNullOrEmpty(subpth.Trim())) {
						initialPathQueue.Enqueue(subpth);
					}
				}
			}
		}

		public string SelectedPath {
			get {
				if (formDisplayed && tvwFolders.Nodes.Count > 0) {
                    AATreeNode selectedNode = (AATreeNode)tvwFolders.SelectedNode;
					// Once shown, recomputes from the selected node's display path, prefixed with
					// the root unless the root is one character long; it expects a selected node.
					selectedPath = browserRootPath.Length > 1 ? browserRootPath + selectedNode.DisplayFullPath() : selectedNode.DisplayFullPath();
				}
				return selectedPath;
			}
			set {
				selectedPath = value;
			}
		}

        private RemoteBrowsing remoteBrowsing;

		public RemoteBrowsing RemoteBrowsing {
			get { return remoteBrowsing; }
			set {
				// Moves the completion handler from the old browser to the new one so only one
				// instance feeds this tree; the same instance again does nothing.
				if (remoteBrowsing == value) {
					return;
				}
				if (remoteBrowsing != null) {
					remoteBrowsing.EnumFoldersFinished -= enumFoldersFinished;
				}
				remoteBrowsing = value;
				remoteBrowsing.EnumFoldersFinished += enumFoldersFinished;
			}
		}
        #endregion

		#region Events/EventHandlers
        public event System.EventHandler RemoteBrowsingChanged;

		private void OnRemoteBrowsingChanged(EventArgs e) {
			// Relists from a fresh root once the form is shown, then raises RemoteBrowsingChanged.
			if (formDisplayed && RemoteBrowsing != null) {
				EnumerateFolders(null);
			}
			if (RemoteBrowsingChanged != null) {
				RemoteBrowsingChanged(this, e);
			}
		}
        #endregion

		// private helper methods
		#region MethodsHelper

		private void EnumerateFolders(AATreeNode parentNode) {
			// Null rebuilds the tree from a new root node; otherwise the given node is listed. The
			// result arrives later through enumFoldersFinished.
			Cursor.Current = Cursors.WaitCursor;
			Application.DoEvents();
			if (parentNode == null) {
				tvwFolders.Nodes.Clear();
				parentNode = new AATreeNode();
				parentNode.ImageKey = "web";
				parentNode.SelectedImageKey = "web";

				tvwFolders.Nodes.Add(parentNode);
				parentNode.Name = BrowserRootPath;
				parentNode.BackColor = System.Drawing.SystemColors.ActiveCaption;
				parentNode.RawFullPath = BrowserRootPath;
				if (!this.isRetrieveMode) {
					// Root label: the host name when the whole host is browsed, else the last path
					// component, or the path itself when it is one character such as "/";
					// "/home/u" shows "u".
					parentNode.Text = this.browseEntireHost ? remoteBrowsing._tmpHost : BrowserRootPath.Length > 1 ? Path.GetFileName(BrowserRootPath) : BrowserRootPath;
				} else {
					parentNode.Text = BrowserRootPath.Length > 1 ? Path.GetFileName(BrowserRootPath) : BrowserRootPath;
				}
			}
			string parentText = parentNode.Text;
			string rawFullPath = parentNode.RawFullPath;

			// The animation overlay covers the tree's client area while the listing runs; the
			// completion handler hides it again.
			this.imgAnimation.Size = this.tvwFolders.ClientRectangle.Size;
			this.imgAnimation.Left = tvwFolders.Left + (tvwFolders.Width - this.imgAnimation.Width) / 2;
			this.imgAnimation.Top = tvwFolders.Top + (tvwFolders.Height - this.imgAnimation.Height) / 2;
			imgAnimation.Visible = true;
			String rss = null;
			if (!string.IsNullOrEmpty(parentText)) {
				rss = "Loading " + parentText;
			} else {
				rss = "Connecting to " + RemoteBrowsing._tmpUser + "@" + RemoteBrowsing._tmpHost;
			}
			showStatusText(rss);
			Application.DoEvents();
			// rawPathToLoad must be set before EnumFolders, since the completion handler reads it
			// to locate the node.
			RemoteBrowsing.rawPathToLoad = rawFullPath;
			RemoteBrowsing.EnumFolders();

		}

		public void showStatusText(string str) {
			statusText.Text = str;
			// DoEvents makes the new text paint during blocking work.
			Application.DoEvents();
		}

		private void tvwFolders_BeforeExpand(object sender, System.Windows.Forms.TreeViewCancelEventArgs e) {
			AATreeNode treenode = (AATreeNode)e.Node;
			// Tag is false only for folders not yet listed; listed folders expand from their
			// existing children.
			bool isEnumerated = (bool)treenode.Tag;
			if (!isEnumerated) {
				EnumerateFolders(treenode);
			}
		}
		
		private void FormDataChanged(object sender, System.EventArgs e)
		{
			// A source may be any selected node; a destination outside retrieve mode may not be
			// the root. Retrieve mode leaves OK to the check-box handler.
			bool noSelection = tvwFolders.SelectedNode == null;
			bool isRoot = (tvwFolders.SelectedNode == tvwFolders.Nodes[0]);
			if (isSource) {
				btnOk.Enabled = !noSelection;
				return;
			}
			if (!isRetrieveMode) {
				btnOk.Enabled = !noSelection && !isRoot;
			}
		}

		private void tvwFolders_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			FormDataChanged(sender, e);
		}

		private void btnNewFolder_Click(object sender, System.EventArgs e) {
			// Wired to btnRetrieveAll: in retrieve mode it retrieves everything after Cleanup,
			// otherwise it creates a new folder.
			if(isRetrieveMode) {
				DialogResult = DialogResult.OK;
				this.Cleanup();
				RetrieveAll();
				return;
			}
			
			CreateNewRemoteFolder newFolderDialog = new CreateNewRemoteFolder();
			DialogResult dlgRes = newFolderDialog.ShowDialog(this);
			String newFolderPath = newFolderDialog.FolderName;
			newFolderDialog.Dispose();
			
			if (dlgRes == DialogResult.OK && !string.IsNullOrEmpty(newFolderPath)) {

				// encode name to remote encoding
				if (RemoteBrowsing._remoteEncoding != null) {
					// Converted to the remote encoding before the path check and the creation
					// call.
					newFolderPath = WrapperBase.ConvertStringToRemoteEncoding(newFolderPath, RemoteBrowsing._remoteEncoding);
				}

				// A bare name is created under the selected folder: "new" under "/home/u/a"
				// becomes "/home/u/a/new".
				if(!newFolderPath.Contains("/")) {
				    newFolderPath = FullRemotePath() + "/" + newFolderPath;
				}

				if (remoteBrowsing.CreateFolder(newFolderPath)) {
					// Relisting from the root with the new path as InitialPath descends to the new
					// folder and selects it.
					InitialPath = newFolderPath;
					EnumerateFolders(null);
				} else {
					MessageBox.Show(this, string.Format(Properties.Resources.RemoteLogin_Exception, "Could not create new folder ", newFolderPath, ", error: ", this.remoteBrowsing.errorBuffer.ErrorMessage));
				}
			}
		}


		private void RetrieveAll() {
			frmMain.appDelegate.RetrieveAllInSelectedSync();
		}

		/// <summary>
		/// A checked node stands for its whole subtree, so its children are not visited; only
		/// unchecked nodes are searched deeper.
		/// </summary>
		private void CollectCheckedChildNodes(AATreeNode node, List<AATreeNode> nodeList) {
			int i = 0;
			for (i = 0; i < node.Nodes.Count; i++) {
                AATreeNode curr = (AATreeNode)node.Nodes[i];
				if (curr.Checked) {
					nodeList.Add(curr);
				} else if (curr.Nodes.Count > 0) {
					CollectCheckedChildNodes(curr, nodeList);
				}
			}
		}

		private bool RetrieveSelectedFiles() {
            // Returns false only when nothing is checked, keeping the dialog open; an empty tree
            // counts as done.
            AATreeNode homeFolderNode = tvwFolders.Nodes.Count > 0 ? (AATreeNode)tvwFolders.Nodes[0] : null;
            
            if (homeFolderNode == null) {
				return true;
			}
			
			if (homeFolderNode.Checked) {
				RetrieveAll();
				return true;
			}

			List<AATreeNode> nodeList = new List<AATreeNode>();
			CollectCheckedChildNodes(homeFolderNode, nodeList);
			if (nodeList.Count < 1) {
				MessageBox.Show(Properties.Resources.RetrieveNoFilesChecked);
				return false;
			} else {
				// Groups checked nodes by parent raw path. Each list starts with a parent label,
				// then per node its Name and, for folders, its paired .aad name: folders "a" and
				// "b" under root "/home/u" give "/home/u" -> [label, "a", aad of a, "b", aad of
				// b].
				Dictionary<String, List<String>> nodePaths = new Dictionary<string, List<String>>();
				foreach (AATreeNode iterNode in nodeList) {
					String parentFullPath = ((AATreeNode)iterNode.Parent).RawFullPath;
					if (parentFullPath == null) {
						// A parent without a raw path uses the path listed last.
						parentFullPath = RemoteBrowsing.rawPathToLoad;
					}
					List<String> nodesInPath = null;
					nodePaths.TryGetValue(parentFullPath, out nodesInPath);
					if (nodesInPath == null) {
						nodesInPath = new List<String>();
						// first nxt element in array is the parent directory
						if (iterNode.Parent == homeFolderNode) {
							// Direct children of the root get a resource label instead of the
							// root's Text.
							nodesInPath.Add(Properties.Resources.DestinationRootFolder);
						} else {
							nodesInPath.Add(iterNode.Parent.Text);
						}
						nodePaths.Add(parentFullPath, nodesInPath);
					}

					nodesInPath.Add(iterNode.Name);
					if (!iterNode.isLeaf) {
						nodesInPath.Add(iterNode.dirFileName);
					}
				}
				// The connection is closed before the selection is handed to the sync retrieve.
				remoteBrowsing.CloseConnection();
				frmMain.appDelegate.RetrieveInSelectedSync(nodePaths);
			}
			
			return true;
		}

		private void UncheckParentNodes(AATreeNode node) {
			AATreeNode parent = null;
			// Toggling a node means no ancestor stays wholly selected, so each ancestor up to the
			// root is unchecked; callers set _isNodeProcessing first because these assignments
			// raise BeforeCheck.
			while ((parent = (AATreeNode)node.Parent) != null) {
				parent.Checked = false;
				node = parent;
				if (node == tvwFolders.Nodes[0]) { return; }
			}
		}
		
		/// <summary>
		/// recursively scans child nodes and updatess their Checked property
		/// </summary>
		/// <param name="node"></param>
		/// <param name="isChecked">the new Checked value all child nodes are given, node itself excluded</param>
		/// <returns></returns>
		private int CheckAllChildren(AATreeNode node, bool isChecked) {
			// Sets node itself as well as every descendant, children first, and returns how many
			// nodes ended checked: checking a folder with two children returns 3, unchecking
			// returns 0.
			int numChecked = 0;
			for (int i = 0; i < node.Nodes.Count; i++) {
				numChecked += CheckAllChildren((AATreeNode)node.Nodes[i], isChecked);
			}
			node.Checked = isChecked;
			if (node.Checked) {
				numChecked++;
			}
			return numChecked;
		}

		/// <summary>
		/// Re-entrancy guard: setting Checked in code raises BeforeCheck again, which must not
		/// rerun this logic.
		/// </summary>
		bool _isNodeProcessing = false;

		private void tvwFolders_BeforeCheck(object sender, System.Windows.Forms.TreeViewCancelEventArgs e){
			if(_isNodeProcessing) {
				return;
			}
			AATreeNode node = (AATreeNode)e.Node;
            AATreeNode homeNode = tvwFolders.Nodes.Count > 0 ? (AATreeNode)tvwFolders.Nodes[0] : null;
            
            if (homeNode == null) {
				return;
			}

			// Ticking the root selects everything, so it needs an OK confirmation; any other
			// answer vetoes the check.
			if (node == homeNode) {
				DialogResult dlgRes = MessageBox.Show(Properties.Resources.RemoteFolderBrowse_Retrieve_Warning, Properties.Resources.AlertBoxTitle, MessageBoxButtons.OKCancel);
				if (dlgRes != DialogResult.OK) {
					e.Cancel = true;
					return;
				}
			}
			_isNodeProcessing = true;
			UncheckParentNodes(node);
			// The subtree takes the opposite of the node's current state; OK is enabled only if
			// that leaves at least one node checked.
			btnOk.Enabled = CheckAllChildren(node, !node.Checked) > 0;
			// CheckAllChildren already flipped node itself, so this flips it back to its state
			// before the click.
			node.Checked = !node.Checked;
			_isNodeProcessing = false;
		}

		private void btnUncheckAll_Click(object sender, EventArgs e) {
			int i = 0;
			// Set so the unchecks below do not rerun the BeforeCheck logic.
			_isNodeProcessing = true;
			for (i = 0; i < tvwFolders.Nodes.Count; i++) {
                CheckAllChildren((AATreeNode)tvwFolders.Nodes[i], false);
                tvwFolders.Nodes[i].Checked = false;
			}
			_isNodeProcessing = false;
		}

		private void btnChangeRetrieveFolder_Click(object sender, EventArgs e) {
			// Updates the stored retrieve folder and the target label from a folder picker that
			// opens at the current folder.
			String destinationPath = frmMain.appDelegate.CurrentConfig.RetrieveFolder;
			FolderBrowserDialog fbd = new FolderBrowserDialog();
			fbd.ShowNewFolderButton = true;
			fbd.SelectedPath = destinationPath;
			fbd.ShowDialog();
			destinationPath = fbd.SelectedPath;
			frmMain.appDelegate.CurrentConfig.RetrieveFolder = destinationPath;
			lblRetrieveTarget.Text = String.Format(GarsaLio.Properties.Resources.RetrieveingTo, frmMain.appDelegate.CurrentConfig.RetrieveFolder);
		}
        #endregion
    }
}
