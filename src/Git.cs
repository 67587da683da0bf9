/*
 * Drives a local LibGit2Sharp clone used to share flow files. The Git constructor opens the clone
 * and leaves repo null when it cannot; CloneAndEnumerateCommitsFromHead creates it, and
 * CommitChanges, Get_Branches, Push and Pull then work on repo. Each network call builds its
 * credentials handler from the settings at the moment it runs. The clone, commit, push and pull
 * methods catch their exceptions and report success or failure in a message box raised through the
 * application dispatcher, which lets them be called from a worker thread. GitListItem is a plain
 * holder whose ToString gives a one-line description.
 */
using LibGit2Sharp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using BPMN_RPA_Studio;
using System.Windows.Threading;

using Settings = BPMN_RPA_Studio.Properties.Settings;
using Handlers = LibGit2Sharp.Handlers;
namespace BPMN_RPA_Studio {
	/// <summary>
	/// Wraps one local clone kept in the "Git" folder under the install directory; all network
	/// calls use the stored user and the stored password after AesCrypto.Decrypt.
	/// </summary>
	public class Git {

		/// <summary>
		/// Looked up by RepoName among the clone's remotes; it stays null when the clone could not
		/// be opened.
		/// </summary>
		public Remote remote;
		/// <summary>
		/// Null until the clone exists; the other methods dereference it.
		/// </summary>
		public Repository repo;
		/// <summary>
		/// The last flow file handled; CommitChanges cuts it down to the bare file name.
		/// </summary>
		private string flowfile;
		/// <summary>
		/// The file name without its folder and .flw extension, shown in the commit message box.
		/// </summary>
		private string flowname;
		private string InstallDir;
		private string LocalDir;
		private string RepoName;

		/// <summary>
		/// The clone address, built from the saved GitUrl and GitRepo settings.
		/// </summary>
		private string source_url;
		public Git(string gitUrl, string gitRepoName, string flowFilePath, string installDir, bool bypasswarning = false) {
			// Gives exactly one .git suffix: "Flows" and "Flows.git" both become "Flows.git".
			RepoName = gitRepoName.Replace(".git", "") + ".git";
			flowfile = flowFilePath;
			// Takes the part after the last backslash and strips the extension, e.g.
			// "C:\flows\Invoice.flw" gives "Invoice".
			flowname = flowFilePath.Split(@"\").Last().Replace(".flw", "").Replace(".FLW", "");
			InstallDir = installDir;
			if (installDir == null) {
				var asm = typeof(MainWindow).Assembly;
				// Falls back to the folder of the running assembly by cutting the dll name out of
				// its path.
				InstallDir = asm.Location.Replace("BPMN-RPA Studio.dll", "");
			}

			// Forces one trailing separator on the saved URL; a path containing backslashes ends
			// in a single backslash instead, e.g. "C:\repos\" becomes "C:\repos\/" and then
			// "C:\repos\". The setting is changed in memory only; nothing here saves it.
			Settings.Default.GitUrl = Settings.Default.GitUrl.TrimEnd('/') + "/";
			if (Settings.Default.GitUrl.Contains(@"\")) Settings.Default.GitUrl = Settings.Default.GitUrl.TrimEnd('/', '\\') + @"\";

			source_url = Settings.Default.GitUrl + Settings.Default.GitRepo.Replace(".git", "") + ".git";
			LocalDir = InstallDir + @"\Git";
			if (!Directory.Exists(LocalDir)) {
				Directory.CreateDirectory(LocalDir);
			}

			try {
				// Throws when LocalDir is not yet a repository; the catch then warns unless
				// bypasswarning is set, and repo stays null.
				repo = new Repository(LocalDir);
				remote = repo.Network.Remotes[RepoName];
			} catch {
				if (!bypasswarning) {
					Application.Current.Dispatcher.Invoke(() => {
						MessageBox.Show("Repository " + RepoName.Replace(".git", "") + " not yet cloned.", "Not cloned", MessageBoxButton.OK, MessageBoxImage.Warning);
					});
				}
			}
		}

		/// <summary>
		/// Clones only when LocalDir has no .git folder; otherwise it tells the user and returns.
		/// </summary>
		public void CloneAndEnumerateCommitsFromHead() {
			if (Directory.Exists(LocalDir)) {
				if (Directory.Exists(LocalDir + @"\.git")) {
					Application.Current.Dispatcher.Invoke(() => {
						MessageBox.Show("Repository " + RepoName.Replace(".git","") + " already cloned.", "Already cloned", MessageBoxButton.OK, MessageBoxImage.Information);
					});
					return;
				}
			}

			try {
				var co = new CloneOptions();
				var crypto = new AesCrypto();
				var pwd = crypto.Decrypt("", Settings.Default.GitPwd);
				co.FetchOptions.CredentialsProvider = new Handlers.CredentialsHandler(
					(_url, _user, _cred) => new UsernamePasswordCredentials {
						Password = pwd,
						Username = Settings.Default.GitUser
					});
				// Clone returns the path of the new repository, which is opened as repo; a second
				// instance in the using block lists the commits to the console and is then
				// disposed.
				var repoPath = Repository.Clone(source_url, LocalDir, co);
				repo = new Repository(repoPath);
				using (var localrepo = new Repository(repoPath)) {
					foreach (LibGit2Sharp.Commit c in localrepo.Commits)
						Console.WriteLine("{0} by {1}", c.Id.ToString(7), c.Author.Name);
				}
				Application.Current.Dispatcher.Invoke(() => {
					MessageBox.Show("Ready cloning repository " + RepoName.Replace(".git", "") + ".", "Ready", MessageBoxButton.OK, MessageBoxImage.Information);
				});
			} catch (Exception e) {
				Application.Current.Dispatcher.Invoke(() => {
					MessageBox.Show(e.Message.ToString(), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
				});
			}
			// repo is set by the constructor or by the clone above; it stays null when the clone
			// failed.
			if (repo != null) { 
				// Saves the first branch as the working branch that Push uses.
				Settings.Default.BranchName = repo.Branches.First().FriendlyName;
				Settings.Default.Save();
			}
		}

		/// <summary>
		/// Copies one flow file into the clone (or deletes it), stages the change and commits it,
		/// optionally on another branch.
		/// </summary>
		public void CommitChanges(string username, string email, string flowFile = "", string message = "", bool remove = false, Branch branch = null) {
			// An empty flowFile reuses the last file, and any other value becomes the new last
			// file. The field is then cut to its bare name for either slash style, e.g.
			// "C:\flows\Invoice.flw" becomes "Invoice.flw".
			if (flowFile == "" && flowfile.Length > 0) {
				flowFile = flowfile;
			} else {
				flowfile = flowFile;
			}
			if (flowFile.Contains(@"\")) {
				flowfile = flowFile.Split(@"\").Last();
			}
			if(flowFile.Contains("/")) {
				flowfile = flowFile.Split(@"/").Last();
			}
			try {
				// Create the committer's signature and commit
				var author = new Signature(username, email, DateTimeOffset.Now);

				// The target inside the clone, e.g. LocalDir\Invoice.flw; an existing copy is
				// overwritten.
				var flowrelfile = LocalDir + @"\" + flowfile;
				if (remove == false) {
					// Copy flowfile into local directory structure
					if (flowrelfile != flowFile) File.Copy(flowFile, flowrelfile, true);     
				}
				else {
					// Delete the flowfile
					File.Delete(flowFile);
				}

				if (remove == false) {
					// Stage the file
					Commands.Stage(repo, flowrelfile);
				}
				else {
					// Delete the file from the Git repository
					Commands.Remove(repo, flowrelfile);
                }

				if (message.Length == 0) message = "Updated " + flowFile;
				// Switching branch creates the branch if it is missing, checks it out and pulls
				// with a merge commit before committing, so the commit lands on the checked-out
				// branch.
				if (branch != null) {
					if (branch.FriendlyName != repo.Head.FriendlyName) {
						if (repo.Branches[branch.FriendlyName] == null) repo.CreateBranch(branch.FriendlyName);
						Commands.Checkout(repo, branch); 

						var po = new PullOptions();
						var crypto = new AesCrypto();
						var pwd = crypto.Decrypt("", Settings.Default.GitPwd);
						po.FetchOptions = new FetchOptions {
							CredentialsProvider = new Handlers.CredentialsHandler(
							(_url, _user, _cred) => new UsernamePasswordCredentials {
								Password = pwd,
								Username = Settings.Default.GitUser
							})
						};
						po.MergeOptions = new MergeOptions {
							CommitOnSuccess = true
						};
						Commands.Pull(repo, author, po);
					}
				}
				// Commit to the repository
				repo.Commit(message, author, author);

				// Clears any wait cursor a caller may have set before showing the result.
				Application.Current.Dispatcher.Invoke(() => {
					Mouse.OverrideCursor = null;
					MessageBox.Show(flowname + " committed.", "Committed", MessageBoxButton.OK, MessageBoxImage.Information);
				});
			} catch (Exception e) {
				Application.Current.Dispatcher.Invoke(() => {
					Mouse.OverrideCursor = null;
					MessageBox.Show(e.Message, "Commit Changes Error", MessageBoxButton.OK, MessageBoxImage.Error);
				});
			}
		}

		/// <summary>
		/// Copies repo.Branches into a list, skipping entries already present; repo has to be open.
		/// </summary>
		public List<Branch> Get_Branches() {
			var list = new List<Branch>();
			foreach (var branch in repo.Branches) {
				if (!list.Contains(branch)) {
					list.Add(branch);
				}
			}
			return list;
		}
		public void Push() {
			try {
				// Push the committed changes to the Git Repository
				var po = new PushOptions();
				var crypto = new AesCrypto();
				var pwd = crypto.Decrypt("", Settings.Default.GitPwd);
				po.CredentialsProvider = new Handlers.CredentialsHandler(
					(_url, _user, _cred) => new UsernamePasswordCredentials {
						Password = pwd,
						Username = Settings.Default.GitUser
					});
				// Prefers "master", then the first branch, but a non-empty BranchName setting
				// overrides both; e.g. BranchName "dev" pushes dev even when master exists.
				var branch = repo.Branches["master"];
				if(branch == null) {
					branch = repo.Branches.First();
				}
				if(Settings.Default.BranchName.Length > 0) {
					branch = repo.Branches[Settings.Default.BranchName];
				}
				repo.Network.Push(branch, po);

				Application.Current.Dispatcher.Invoke(() => {
					Mouse.OverrideCursor = null;
					MessageBox.Show("Ready pushing committed changes to Git Repo " + RepoName.Replace(".git", "") + " (" + branch.FriendlyName + ").", "Ready", MessageBoxButton.OK, MessageBoxImage.Information);
				});
			} catch (Exception e) {
				Application.Current.Dispatcher.Invoke(() => {
					Mouse.OverrideCursor = null;
					MessageBox.Show(e.Message.ToString(), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
				});
			}
		}
		public void Pull() {
			try {
				var po = new PullOptions();
				// Any merge commit the pull creates is signed with the saved user name and email.
				var signature = new Signature(Settings.Default.GitUser, Settings.Default.GitEmail, DateTimeOffset.Now);
				var crypto = new AesCrypto();
				var pwd = crypto.Decrypt("", Settings.Default.GitPwd);
				po.FetchOptions = new FetchOptions {
					CredentialsProvider = new Handlers.CredentialsHandler(
					(_url, _user, _cred) => new UsernamePasswordCredentials {
						Password = pwd,
						Username = Settings.Default.GitUser
					})
				};
				// CommitOnSuccess makes a pull that merges without conflicts end in a merge commit
				// rather than leaving the merge staged.
				po.MergeOptions = new MergeOptions {
					CommitOnSuccess = true
				};
				Commands.Pull(repo, signature, po);
				Application.Current.Dispatcher.Invoke(() => {
					Mouse.OverrideCursor = null;
					MessageBox.Show("Ready pulling Git Repo " + RepoName.Replace(".git", "") + ". Fetched all changes from Git and merged them in the local repository.", "Ready", MessageBoxButton.OK, MessageBoxImage.Information);
				});
			} catch (Exception e) {
				Application.Current.Dispatcher.Invoke(() => {
					Mouse.OverrideCursor = null;
					MessageBox.Show(e.Message.ToString(), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
				});
			}
		}
	}

	/// <summary>
	/// Holds one display entry; ToString gives, for example, "Invoice (Added by &lt;user&gt; on
	/// &lt;date&gt;)".
	/// </summary>
	public class GitListItem {
		private string committedby;
		private string datecommittedby;
		public string name;
		public string notes;
		public string patch;
		private string status;

		public GitListItem(string Name, string Status, string Notes, string Committedby, string DateCommittedby) {
			name = Name;
			status = Status;
			notes = Notes;
			committedby = Committedby;
			datecommittedby = DateCommittedby;
		}

		public override string ToString() {
			return name + " (" + status + " by " + committedby + " on " + datecommittedby + ")";
		}
	}
}
