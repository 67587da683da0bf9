/*
 * Shortens a Git repository's history with LibGit2Sharp and lists the paths in a commit. The
 * public TruncateCommits counts commits in topological order. When there are more than the limit,
 * it passes the commit at that position to the private overload. That overload makes the commit a
 * parentless root, removes backup and tag references, and deletes the loose object files of older
 * commits and of tree entries that only they use.
 */
using System;
using System.IO;
using System.Collections.Generic;

using LibGit2Sharp;

namespace BPMN_RPA_Studio
{
    public class RepositoryUtility
    {
        public RepositoryUtility()
        {
        }
        /// <summary>
        /// Returns the path of every tree entry, directories as well as files, with a directory's
        /// path listed before the paths of its contents.
        /// </summary>
        public string[] GetPaths(LibGit2Sharp.Commit commit)
        {
            List<string> paths = new List<string>();
            RecursivelyGetPaths(paths, commit.Tree);
            return paths.ToArray();
        }
        private void RecursivelyGetPaths(List<string> paths, Tree tree)
        {
            foreach (TreeEntry treeEntry in tree)
            {
                paths.Add(treeEntry.Path);
                if (treeEntry.TargetType == TreeEntryTargetType.Tree)
                {
                    RecursivelyGetPaths(paths, treeEntry.Target as Tree);
                }
            }
        }
        /// <summary>
        /// Example: with 10 commits and a limit of 3, the third commit visited is recorded, 10 &gt;
        /// 3 starts truncation, and that commit becomes the oldest one kept; with 3 or fewer
        /// commits nothing changes.
        /// </summary>
        public void TruncateCommits(string repositoryPath, int maximumCommitCount)
        {
            using IRepository repository = new Repository(repositoryPath);
            int commitCount = 0;
            string currentInitialCommitSHA = null;
            foreach (LibGit2Sharp.Commit commit in repository.Commits.QueryBy(new CommitFilter { SortBy = CommitSortStrategies.Topological }))
            {
                commitCount = commitCount + 1;
                if (commitCount == maximumCommitCount)
                {
                    currentInitialCommitSHA = commit.Sha;
                }
            }
            if (commitCount > maximumCommitCount)
            {
                TruncateCommits(repository, repositoryPath, currentInitialCommitSHA);
            }
        }
        /// <summary>
        /// Queues each object reached from the tree whose SHA is not in treeItems, skipping SHAs
        /// already queued so a shared object is added only once.
        /// </summary>
        private void RecursivelyCheckTreeItems(Tree tree, Dictionary<string, TreeEntry> treeItems, Dictionary<string, GitObject> gitObjectDeleteList)
        {
            foreach (TreeEntry treeEntry in tree)
            {
                if (!treeItems.ContainsKey(treeEntry.Target.Sha))
                {
                    if (!gitObjectDeleteList.ContainsKey(treeEntry.Target.Sha))
                    {
                        gitObjectDeleteList.Add(treeEntry.Target.Sha, treeEntry.Target);
                    }
                }
                if (treeEntry.TargetType == TreeEntryTargetType.Tree)
                {
                    RecursivelyCheckTreeItems(treeEntry.Target as Tree, treeItems, gitObjectDeleteList);
                }
            }
        }
        /// <summary>
        /// Records every object reached from the tree under its SHA; the first entry seen for a SHA
        /// is the one kept.
        /// </summary>
        private void RecursivelyAddTreeItems(Dictionary<string, TreeEntry> treeItems, Tree tree)
        {
            foreach (TreeEntry treeEntry in tree)
            {
                if (!treeItems.ContainsKey(treeEntry.Target.Sha))
                {
                    treeItems.Add(treeEntry.Target.Sha, treeEntry);
                }
                if (treeEntry.TargetType == TreeEntryTargetType.Tree)
                {
                    RecursivelyAddTreeItems(treeItems, treeEntry.Target as Tree);
                }
            }
        }
        private void TruncateCommits(IRepository repository, string repositoryPath, string newInitialCommitSHA)
        {
            Dictionary<string, TreeEntry> treeItems = new Dictionary<string, TreeEntry>();
            LibGit2Sharp.Commit commit = null;
            Dictionary<string, GitObject> gitObjectDeleteList = new Dictionary<string, GitObject>();

            // Commits up to and including the new root only fill treeItems, so every object they
            // use is kept. Each commit after it is queued for deletion along with any object in
            // its tree that is not in treeItems. This relies on the same topological order as the
            // counting pass.
            foreach (LibGit2Sharp.Commit currentCommit in repository.Commits.QueryBy(new CommitFilter { SortBy = CommitSortStrategies.Topological }))
            {
                if (commit != null)
                {
                    gitObjectDeleteList.Add(currentCommit.Sha, currentCommit);
                    RecursivelyCheckTreeItems(currentCommit.Tree, treeItems, gitObjectDeleteList);
                }
                else
                {
                    if (String.Equals(currentCommit.Sha, newInitialCommitSHA, StringComparison.CurrentCultureIgnoreCase) == true)
                    {
                        commit = currentCommit;
                    }
                    RecursivelyAddTreeItems(treeItems, currentCommit.Tree);
                }
            }

            //rewrite history
            Func<LibGit2Sharp.Commit, IEnumerable<LibGit2Sharp.Commit>> CommitParentsRewriter = c => new LibGit2Sharp.Commit[] { };
            // The new root is rewritten with an empty parent list; LibGit2Sharp keeps the previous
            // reference targets as backups under refs/original/.
            repository.Refs.RewriteHistory(new RewriteHistoryOptions { CommitParentsRewriter = CommitParentsRewriter }, new[] { commit });

            // Backup references are removed. For those whose name does not contain master, the
            // loose object they pointed at is deleted as well.
            foreach (Reference reference in repository.Refs.FromGlob("refs/original/*"))
            {
                repository.Refs.Remove(reference);
                if (reference.CanonicalName.IndexOf("master", 0, StringComparison.CurrentCultureIgnoreCase) == -1)
                {
                    DeleteGitBlob(repositoryPath, reference.TargetIdentifier);
                }
            }
            // Tags that point at a deleted commit, directly or through an annotated tag object,
            // are removed so they do not point at a missing object.
            foreach (Reference reference in repository.Refs.FromGlob("refs/tags/*"))
            {
                if (gitObjectDeleteList.ContainsKey((reference.ResolveToDirectReference().Target as TagAnnotation)?.Target.Sha ?? reference.TargetIdentifier))
                {
                    repository.Refs.Remove(reference);
                }
            }
            //delete unused objects
            foreach (KeyValuePair<string, GitObject> gitObject in gitObjectDeleteList)
            {
                // Objects are only removed when they are stored as loose files; an object inside a
                // pack file has no matching file and is left in place.
                DeleteGitBlob(repositoryPath, gitObject.Value.Sha);
            }
        }
        /// <summary>
        /// Maps a SHA to its loose object file, using the first two characters as the folder under
        /// .git\objects and the rest as the file name, and deletes that file if it is present.
        /// </summary>
        private void DeleteGitBlob(string repositoryPath, string blobSHA)
        {
            string gitDirectory = Path.Combine(Path.Combine(repositoryPath, @".git\objects"), blobSHA.Substring(0, 2));
            string fileToDelete = Path.Combine(gitDirectory, blobSHA.Substring(2));
            if (Directory.Exists(gitDirectory) == true)
            {
                string[] fileNames = Directory.GetFiles(gitDirectory);
                foreach (string fileName in fileNames)
                {
                    if (String.Equals(fileToDelete, fileName, StringComparison.CurrentCultureIgnoreCase) == true)
                    {
                        var fileInfo = new FileInfo(fileToDelete);
                        // File.Delete throws on a read-only file, so the flag is cleared first.
                        if (fileInfo.IsReadOnly)
                        {
                            fileInfo.IsReadOnly = false;
                        }
                        File.Delete(fileToDelete);
                        // fileNames was read before the delete, so a length of 1 means the folder
                        // is now empty.
                        if (fileNames.Length == 1)
                        {
                            //remove directory
                            Directory.Delete(gitDirectory);
                        }
                    }
                }
            }
        }
    }
}
