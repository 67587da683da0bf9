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
        for (int i = 1; i <= count; i++)
        {
            var author = new Signature("Ann", "ann@example.com", DateTimeOffset.Now.AddMinutes(i));
            File.WriteAllText(Path.Combine(path, "flows", "flow.flw"), "version " + i);
            Commands.Stage(repo, "*");
            repo.Commit("Commit " + i, author, author);
        }
        return path;
    }

    [Fact]
    public void Truncating_keeps_the_newest_commits_and_makes_the_last_a_root()
    {
        string path = Repository_with_commits(5);

        new RepositoryUtility().TruncateCommits(path, 3);

        using var repo = new Repository(path);
        var commits = repo.Head.Commits.ToList();
        Assert.Equal(new[] { "Commit 5", "Commit 4", "Commit 3" }, commits.Select(c => c.MessageShort));
        Assert.Empty(commits.Last().Parents);
    }

    [Fact]
    public void Paths_of_a_commit_list_a_folder_before_its_files()
    {
        using var repo = new Repository(Repository_with_commits(1));

        Assert.Equal(new[] { "flows", Path.Combine("flows", "flow.flw") }, new RepositoryUtility().GetPaths(repo.Head.Tip));
    }
}
