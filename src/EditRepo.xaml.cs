/*
 * Shows the files in the tip commit of the current Git branch, and lets the user add files, delete
 * files and switch branches. LoadList compares the tip commit's tree with its first parent's tree.
 * It lists the matching BPMN-RPA files along with the tip's message, author and time. Each action
 * handler calls LoadList again afterwards to refresh the list. The Git wrapper in the git field is
 * shared state and must be assigned before the window loads. Installpath is worked out in the
 * constructor and is the base for the paths of deleted files, and branch changes are saved to the
 * application settings.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using Microsoft.Win32;
using System.IO;
using System.Data.SqlClient;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using LibGit2Sharp;

namespace BPMN_RPA_Studio
{
    public partial class EditRepo : Window
    {
        /// <summary>
        /// Must be assigned by the caller before the window loads, because LoadList and most
        /// handlers read git.repo.
        /// </summary>
        public Git git;
        public string Installpath;
        public EditRepo()
        {
            InitializeComponent();
            Assembly asm = typeof(MainWindow).Assembly;
            // Strips the assembly file name to leave its folder, so folder\BPMN-RPA Studio.dll
            // becomes folder\ with the trailing separator kept.
            Installpath = asm.Location.Replace("BPMN-RPA Studio.dll", "");

        }

        public void LoadList()
        {
            // Cleared first so that an empty or failed load leaves the list blank instead of
            // showing the previous branch's files.
            lstRepo.ItemsSource = null;
          
            List<GitListItem> items = new List<GitListItem>();
            // An initial commit has no parent and is compared with an empty tree. A Git error is
            // shown; a repository without commits gives the "no files" warning.
            try
            {
                Tree NewTree = git.repo.Head.Tip.Tree;
                Tree OldTree = git.repo.Head.Tip.Parents.FirstOrDefault()?.Tree;

                LibGit2Sharp.Commit commit = git.repo.Head.Tip;
                // IncludeUnmodified makes the diff list every file in the tip tree, not only the
                // changed ones, so unchanged files appear with status Unmodified.
                foreach (TreeEntryChanges c in git.repo.Diff.Compare<TreeChanges>(OldTree, NewTree, new CompareOptions { IncludeUnmodified = true }))
                {
                    // This is a case-insensitive substring test on the whole path, so for example
                    // Flows/Main.FLW matches, and files without these extensions are dropped.
                    if (c.Path.ToLower().Contains(".flw") || c.Path.ToLower().Contains(".blk") || c.Path.ToLower().Contains(".tpl") || c.Path.ToLower().Contains(".txt") || c.Path.ToLower().Contains(".png"))
                    {
                        // Every row carries the tip commit's message, author and time, not those
                        // of the file's own last commit.
                        GitListItem myitem = new GitListItem(c.Path, c.Status.ToString(), commit.Message, commit.Author.Name, commit.Author.When.ToString("dd-MM-yyyy HH:mm:ss"));
                        items.Add(myitem);

                    }

                }
            }
            catch (LibGit2SharpException ex)
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            catch { }


            if (items.Count == 0)
            {
                MessageBox.Show("No BPMN-RPA files found in this repository.", "No BPMN-RPA files", MessageBoxButton.OK, MessageBoxImage.Warning);
              
            }
            else lstRepo.ItemsSource = items;
        }

        private void BtnAdd_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Title = "Add BPMN-RPA file to Git";
            ofd.Filter = "BPMN-RPA files (*.flw, *.blk, *.tpl, *.txt)|*.flw;*.blk;*.tpl;*.txt";

            if (ofd.ShowDialog() == true)
            {
                // If the dialog leaves NewName null, the commit message falls back to "Updated"
                // followed by the chosen path.
                Commit comments = new Commit();
                comments.label.Content = "Comments:";
                comments.ShowDialog();
                string message = "Updated " + ofd.FileName;
                if (comments.NewName != null) message = comments.NewName;
                Application.Current.Dispatcher.Invoke(() => Mouse.OverrideCursor = Cursors.Wait);
                // The last argument is false here and true for deletions in BtnDel_Click, and no
                // commit is made while git.repo is null.
                if (git.repo != null) git.CommitChanges(Properties.Settings.Default.GitUser, Properties.Settings.Default.GitEmail, ofd.FileName, message, false);

                LoadList();

            }
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void BtnDel_Click(object sender, RoutedEventArgs e)
        {
            if (lstRepo.SelectedItems.Count == 0)
            {
                MessageBox.Show("There are no items selected. Select an item first.", "No items selected", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;

            }

            List<string> selected = new List<string>();
            // Each selected file gets its own commit, using a path built from Installpath, the Git
            // subfolder and the row's repository path.
            foreach (GitListItem item in lstRepo.SelectedItems)
            {
                string filename = item.name;
                selected.Add(filename);
                Application.Current.Dispatcher.Invoke(() => Mouse.OverrideCursor = Cursors.Wait);
                if (git.repo != null) git.CommitChanges(Properties.Settings.Default.GitUser, Properties.Settings.Default.GitEmail, this.Installpath + "\\Git\\" + filename, "Deleted " + filename, true);
            }

            LoadList();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            lstRepo.Items.Clear();
            LoadList();
        }

        private void lstRepo_ItemChecked(object sender, Syncfusion.Windows.Tools.Controls.ItemCheckedEventArgs e)
        {
            // Keeps the branch box showing the checked-out branch whenever a row is checked.
            cmbBranch.Text = git.repo.Head.FriendlyName;
            // Notes are shown only when exactly one row is selected, and zero or several selected
            // rows clear the box.
            if (lstRepo.SelectedItems.Count == 1) txtComments.Text = ((GitListItem)lstRepo.SelectedItems[0]).notes;
            else txtComments.Text = "";
        }

        private void cmbBranch_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Acts only when the combo box overlaps its parent's bounds, as tested by
            // IsUserVisible.
            if (cmbBranch.IsUserVisible())
            {
                Branch br = null;
                string selbranch = ((ContentControl)e.AddedItems[0]).Content.ToString();
                // The indexer returns null for an unknown local name, so Contains is false and a
                // local branch is created at the origin branch's tip. For example, choosing dev
                // when only origin/dev exists creates dev there and checks it out.
                if (!git.repo.Branches.Contains(git.repo.Branches[selbranch]))
                {
                    Branch trackedBranch = git.repo.Branches["origin/" + selbranch];
                    Branch CurrentBranch = git.repo.CreateBranch(selbranch, trackedBranch.Tip);
                    br = Commands.Checkout(git.repo, CurrentBranch);
                }
                else
                {
                    br = Commands.Checkout(git.repo, git.repo.Branches[selbranch]);
                }
                // The checked-out branch's name is saved to the user settings so that it is kept
                // for the next run.
                Properties.Settings.Default.BranchName = br.FriendlyName;
                Properties.Settings.Default.Save();
                LoadList();
            }

        }
    }
}
