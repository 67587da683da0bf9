/*
 * Tests RepositoryUtility against real Git repositories built in temporary folders with
 * LibGit2Sharp. A helper creates a history in which each commit rewrites one flow file. One test
 * tags the oldest commit, truncates the history to three commits and checks the surviving commits
 * and tags. The other checks the order of paths listed for a single commit.
 */
using System;
using System.IO;
using System.Linq;
using BPMN_RPA_Studio;
using LibGit2Sharp;
using Xunit;

public class RepositoryUtilityTests
{
    private static string Repository_with_commits(int count)
    {
        string path = Directory.CreateTempSubdirectory().FullName;
        Repository.Init(path);
        using var repo = new Repository(path);
        Directory.CreateDirectory(Path.Combine(path, "flows"));
        // All commits share this one timestamp, so their order can't be told by date, and the test
        // below sorts topologically instead.
        var when = DateTimeOffset.Now;
        for (int i = 1; i <= count; i++)
        {
            var author = new Signature("Ann", "ann@example.com", when);
            File.WriteAllText(Path.Combine(path, "flows", "flow.flw"), "version " + i);
            Commands.Stage(repo, "*");
            repo.Commit("Commit " + i, author, author);
        }
        return path;
    }

    [Fact]
    public void Truncating_commits_of_one_second_keeps_the_newest_makes_the_last_a_root_and_drops_old_tags()
    {
        string path = Repository_with_commits(5);
        using (var tagged = new Repository(path))
            tagged.ApplyTag("v1", tagged.Commits.Single(c => c.MessageShort == "Commit 1").Sha, new Signature("Ann", "ann@example.com", DateTimeOffset.Now), "First flow");

        new RepositoryUtility().TruncateCommits(path, 3);

        using var repo = new Repository(path);
        var commits = repo.Commits.QueryBy(new CommitFilter { SortBy = CommitSortStrategies.Topological }).ToList();
        Assert.Equal(new[] { "Commit 5", "Commit 4", "Commit 3" }, commits.Select(c => c.MessageShort));
        // With 3 of 5 kept, Commit 3 becomes the oldest commit and must have no parent.
        Assert.Empty(commits.Last().Parents);
        // The v1 tag pointed at the dropped Commit 1, so no tag may remain.
        Assert.Empty(repo.Tags);
    }

    [Fact]
    public void Paths_of_a_commit_list_a_folder_before_its_files()
    {
        using var repo = new Repository(Repository_with_commits(1));

        Assert.Equal(new[] { "flows", Path.Combine("flows", "flow.flw") }, new RepositoryUtility().GetPaths(repo.Head.Tip));
    }
}
