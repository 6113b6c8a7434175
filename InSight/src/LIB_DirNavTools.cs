/*
 * Fills Windows Forms controls from the file system: a tree view with the folder hierarchy under a
 * root path, and a list view, a list box or both with file names matching a prefix and extension.
 * LoadTreeViewWithFolderList resets two static fields, then LoadTreeNodeWithFolderSet recurses
 * through subfolders, clearing the success flag on each caught exception and counting each folder
 * node it adds. The public tree method returns that flag. Progress and errors are written through
 * DebugOutput with nested indentation.
 */
using System;
using System.IO;
using System.Windows.Forms;

    static class LIB_DirNavTools
    {
        /// <summary>
        /// Shared by the whole recursion: a failure in any subfolder sets it false, but loading
        /// carries on with the remaining folders.
        /// </summary>
        private static Boolean _TreeViewTools_LoadTreeViewWithFolderListOK = false;
        private static Int32 _TreeViewTools_LoadTreeViewWithFolderListCount = 0;

        public static Boolean LoadTreeViewWithFolderList(TreeView LTVWFL_TargetTreeView, String LTVWFL_FolderListRootFQP)
        {
            DebugOutput.WriteLineIndented(""); DebugOutput.WriteLineIndented("LoadTreeViewWithFolderList() BEGIN"); DebugOutput.ODIndentPlus(2); {

            _TreeViewTools_LoadTreeViewWithFolderListOK = true;
            _TreeViewTools_LoadTreeViewWithFolderListCount = 0;

            try
            {
                DirectoryInfo Dir = new DirectoryInfo(LTVWFL_FolderListRootFQP);

                DebugOutput.WriteLineIndented(Dir.FullName);

                if (Dir.Exists == true)
                {
                    TreeNode RootNode = new TreeNode(LTVWFL_FolderListRootFQP, 0, 1);
                    RootNode.Tag = Dir;
                    // The root node joins the view only after its full subtree is built, and it is
                    // not counted.
                    LoadTreeNodeWithFolderSet(Dir.GetDirectories(), RootNode);
                    LTVWFL_TargetTreeView.Nodes.Add(RootNode);
                }
                else
                {
                    // A missing root adds nothing and returns false, as does an exception caught
                    // below.
                    _TreeViewTools_LoadTreeViewWithFolderListOK = false;
                }
            }
            catch (Exception E)
            {
                DebugOutput.WriteLineIndented("* " + E.Message);
                _TreeViewTools_LoadTreeViewWithFolderListOK = false;
            }

            DebugOutput.ODIndentMinus(2); DebugOutput.WriteLineIndented("LoadTreeViewWithFolderList() END..." + _TreeViewTools_LoadTreeViewWithFolderListCount.ToString() + " folders added"); DebugOutput.WriteLineIndented(""); } return _TreeViewTools_LoadTreeViewWithFolderListOK;
        }
        
		private static Boolean IsReservedFolderName(String IRFN_FolderFQDToCheck)
		{
			// Substring(2) drops a two-character drive prefix, so "C:\$RECYCLE.BIN" becomes
			// "\$RECYCLE.BIN" and matches. Only folders directly under a drive root can match;
			// "D:\x\RECYCLER" gives "\x\RECYCLER" and is kept.
			switch (IRFN_FolderFQDToCheck.Substring(2))
			{
				case (@"\$RECYCLE.BIN") : return true;
				case (@"\RECYCLER") : return true;
				case (@"\System Volume Information") : return true;
				default : return false;
			}
		}        
		
		private static void LoadTreeNodeWithFolderSet(DirectoryInfo[] LTNWFS_FolderSet, TreeNode LTNWFS_FolderSetTargetTreeNode)
        {
			TreeNode NewTreeNode = null;			
			Boolean NewNodeOK;
			
            foreach (DirectoryInfo Dir in LTNWFS_FolderSet)
            {
                DebugOutput.WriteIndented("." + Dir.FullName);
				
				if (IsReservedFolderName(Dir.FullName) != true)
				{
                DebugOutput.ODSN(""); 

					try
					{
						NewTreeNode = new TreeNode(Dir.Name, 0, 1);
						NewTreeNode.Tag = Dir;
						
						NewNodeOK = true;
					}
					catch (Exception E)
					{
						DebugOutput.WriteLineIndented("* " + E.Message);
						
						NewNodeOK = false;
						
						_TreeViewTools_LoadTreeViewWithFolderListOK = false;
					}
				
					if (NewNodeOK == true)
					{
						try
						{
							// If the subfolders cannot be listed, the folder is still added as a
							// leaf node; only the flag records the failure.
							DirectoryInfo[] DirectorySet = Dir.GetDirectories();
						
							if (DirectorySet.Length > 0)
							{
								LoadTreeNodeWithFolderSet(DirectorySet, NewTreeNode);
							}
						}
						catch (Exception E)
						{
							DebugOutput.WriteLineIndented("* " + E.Message);
							
							_TreeViewTools_LoadTreeViewWithFolderListOK = false;
						}
						
						// Each node gets its children before it is attached to its parent, and the
						// count rises by one for each folder added.
						LTNWFS_FolderSetTargetTreeNode.Nodes.Add(NewTreeNode);
						
						_TreeViewTools_LoadTreeViewWithFolderListCount++;
					}
				}
				else
				{
                DebugOutput.ODSN("...RESERVED SYSTEM FOLDER -- SKIPPED");
				}
            }
        }

public static Boolean LoadListCtrlWithFileNames(ListView LLCWFN_TargetListView, ListBox LLCWFN_TargetListBox, String LLCWFN_FileNameSourceFQD, String LLCWFN_FileNamePrefixFilter, String LLCWFN_FileNameExtensionSansDotFilter, out String LLCWFN_ErrorText)
        {
Boolean HasListView;
Boolean HasListBox;

String FileFilterSpec;
String FileExtensionFilter;

            String[] FileNameSet = new String[0];

HasListView = LLCWFN_TargetListView != null;
HasListBox = LLCWFN_TargetListBox != null;

            DebugOutput.WriteLineIndented(""); DebugOutput.WriteLineIndented("LoadListViewWithFileNames() BEGIN"); DebugOutput.ODIndentPlus(2); {

LLCWFN_ErrorText = "<Undefined>";

// An empty extension becomes "*". Prefix "log" with extension "txt" gives the pattern "log*.txt";
// with an empty extension it gives "log*.*".
if (LLCWFN_FileNameExtensionSansDotFilter == "")
{
FileExtensionFilter = "*";
}
else
{
FileExtensionFilter = LLCWFN_FileNameExtensionSansDotFilter;
}            

FileFilterSpec = LLCWFN_FileNamePrefixFilter + "*." + FileExtensionFilter;
            try
            {
FileNameSet = Directory.GetFiles(LLCWFN_FileNameSourceFQD, FileFilterSpec);

Int32 FileNameIndex = 0;
Int32 FileNameCount = FileNameSet.Length;

// The controls are cleared only after GetFiles succeeds. A failing directory leaves their old
// contents in place and sets the error text instead.
if (HasListView)
{
LLCWFN_TargetListView.Items.Clear();
}
if (HasListBox)
{
LLCWFN_TargetListBox.Items.Clear();
}

while (FileNameIndex < FileNameCount)
{
String FileName = Path.GetFileName(FileNameSet[FileNameIndex]);

DebugOutput.WriteLineIndented("." + FileName);

if (HasListView)
{
LLCWFN_TargetListView.Items.Add(FileName, 0 );
}
if (HasListBox)
{
LLCWFN_TargetListBox.Items.Add(FileName);
}

FileNameIndex++;
}
// An empty error text marks success, and the return value compares against it. Every path
// overwrites "<Undefined>", with either "" or the exception message.
LLCWFN_ErrorText = "";			
            }
            catch (Exception E)
            {
LLCWFN_ErrorText = E.Message;
}

            // The logged count is FileNameSet.Length, which stays 0 when GetFiles throws.
            DebugOutput.ODIndentMinus(2); DebugOutput.WriteLineIndented("LoadListViewWithFileNames() END..." + FileNameSet.Length.ToString() + " files added"); DebugOutput.WriteLineIndented(""); } return LLCWFN_ErrorText == "";
        }
    }
