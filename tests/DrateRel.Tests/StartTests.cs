using draterel.activity;
using draterel.data;

namespace DrateRel.Tests;

public class StartTests
{
  static string Db => Path.Combine(App.Root, "draterel", "db");

  static string[] CompanyFiles() => Directory.GetFiles(Db, "data-*.dat").Select(Path.GetFileName).Order().ToArray()!;

  [Fact]
  public void FirstStartSeedsThreeCompaniesAndSecondStartReadsThemBack()
  {
    string page = App.Open();
    Assert.StartsWith("<html>", page);
    foreach (var f in new[] { "settings.dat", "companyset.dat", "themeset.dat" })
      Assert.True(File.Exists(Path.Combine(Db, f)), f);
    for (int i = 0; i < 100 && CompanyFiles().Length < 3; i++)
      Thread.Sleep(100);
    var files = CompanyFiles();
    Assert.Equal(3, files.Length);
    int companies = CompanySet.GetInstance().GetSize();
    string active = CompanySet.GetActiveCompany().GetHedStr();

    App.Restart();

    Assert.Null(CompanySet.GetInstance().GetErrorMessage());
    Assert.False(ActivityManager.IsStartError());
    Assert.Equal(companies, CompanySet.GetInstance().GetSize());
    Assert.Equal(active, CompanySet.GetActiveCompany().GetHedStr());
    Assert.Equal(files, CompanyFiles());
    Assert.StartsWith("<html>", App.Open());
  }
}
