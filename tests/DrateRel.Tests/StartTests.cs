/*
 * Checks that opening the app writes its settings and company files, then restarts it and checks
 * that the company count, active company header and file list are unchanged.
 */
using draterel.activity;
using draterel.data;

namespace DrateRel.Tests;

public class StartTests
{
  static string Db => Path.Combine(App.Root, "draterel", "db");

  /// <summary>
  /// Full paths are cut to file names and sorted, so the list can be compared with the seeded names
  /// and with a later listing.
  /// </summary>
  static string[] CompanyFiles() => Directory.GetFiles(Db, "data-*.dat").Select(Path.GetFileName).Order().ToArray()!;

  /// <summary>The demo company over the two years before this one and the new company of this year.</summary>
  static readonly string[] Seeded = { $"data-000-{DateTime.Now.Year - 2}.dat", $"data-000-{DateTime.Now.Year - 1}.dat", $"data-001-{DateTime.Now.Year}.dat" };

  [Fact]
  public void FirstStartSeedsThreeCompaniesAndSecondStartReadsThemBack()
  {
    string page = App.Open();
    Assert.StartsWith("<html>", page);
    foreach (var f in new[] { "settings.dat", "companyset.dat", "themeset.dat" })
      Assert.True(File.Exists(Path.Combine(Db, f)), f);
    // Polls up to 100 times at 100 ms, about 10 seconds, until every seeded file is present.
    for (int i = 0; i < 100 && Seeded.Except(CompanyFiles()).Any(); i++)
      Thread.Sleep(100);
    var files = CompanyFiles();
    // Passes if every seeded name is present, even when other company files also exist.
    Assert.Empty(Seeded.Except(files));
    int companies = CompanySet.GetInstance().GetSize();
    string active = CompanySet.GetActiveCompany().GetHedStr();

    // The values captured above are the baseline the reloaded state must match.
    App.Restart();

    Assert.Null(CompanySet.GetInstance().GetErrorMessage());
    Assert.False(ActivityManager.IsStartError());
    Assert.Equal(companies, CompanySet.GetInstance().GetSize());
    Assert.Equal(active, CompanySet.GetActiveCompany().GetHedStr());
    Assert.Equal(files, CompanyFiles());
    Assert.StartsWith("<html>", App.Open());
  }
}
