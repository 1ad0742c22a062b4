/*
 * Drives the rules database adapter through RulesDBFactory against a company file and a rules file
 * written into a fresh temporary folder for each test. Open writes the company XML from Item and
 * Template fragments and creates the adapter, and Saved reads a template back from disk, so
 * assertions see what the adapter wrote. The rules file holds version 7 and template T, with a
 * valid and an obsolete submit method (S, OLD) and frequency (F, GONE).
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Intuit.Payroll.Integration.Rules.QB.DB.Api;
using Intuit.Payroll.Rules.Api;
using Intuit.Payroll.RulesDB.Api;
using Xunit;

// The company and rules files are process-wide settings of the stand-ins.
[Collection("stand-in settings")]
public class RulesDBTests : IDisposable
{
	private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
	private readonly string companyFile;

	public RulesDBTests()
	{
		Directory.CreateDirectory(folder);
		companyFile = Path.Combine(folder, "company.xml");
		RulesObjectBroker.RulesFile = Path.Combine(folder, "rules.xml");
		File.WriteAllText(RulesObjectBroker.RulesFile,
			"<rules version='7'><template id='T'><submit id='S'/><submit id='OLD' obsolete='true'/>" +
			"<frequency id='F'/><frequency id='GONE' obsolete='true'/></template></rules>");
	}

	public void Dispose()
	{
		Directory.Delete(folder, true);
	}

	/// <summary>
	/// The items are joined under a root with no rulesVersion attribute, so any version in the
	/// saved file can only come from a sync.
	/// </summary>
	private IRulesDB Open(params string[] items)
	{
		File.WriteAllText(companyFile, "<company>" + string.Concat(items) + "</company>");
		DefaultRulesSession.CompanyFile = companyFile;
		return RulesDBFactory.CreateRulesDB();
	}

	/// <summary>
	/// An empty template string gives an item with no template element, which the
	/// CreatePaymentTemplate test needs.
	/// </summary>
	private static string Item(int record, int taxLaw, string template)
	{
		return string.Format("<item record='{0}' taxLaw='{1}'>{2}</item>", record, taxLaw, template);
	}

	private static string Template(string status, string id, string submitMethod, string frequency, string name)
	{
		return string.Format("<template status='{0}' id='{1}' submitMethod='{2}' frequency='{3}' name='{4}'/>", status, id, submitMethod, frequency, name);
	}

	private XElement Saved(int record)
	{
		return XDocument.Load(companyFile).Root.Elements("item").Single(i => (int)i.Attribute("record") == record).Element("template");
	}

	[Fact]
	public void GetTaxLawIDListLeavesOutItemsWithoutATaxLaw()
	{
		IRulesDB rulesDB = Open(Item(1, 101, ""), Item(2, 0, ""), Item(3, 205, ""));
		// Item 2 has tax law 0 and is left out, and the IDs come back boxed, so they are compared
		// as objects.
		Assert.Equal(new object[] { 101, 205 }, rulesDB.GetTaxLawIDList().Cast<object>());
	}

	[Fact]
	public void FindGivesTheTemplateOfThatIDOrAnEmptyUndefinedOne()
	{
		IRulesDB rulesDB = Open(Item(4, 1, Template("Defined", "T", "S", "F", "Mine")), Item(5, 1, Template("Undefined", "", "", "", "")));
		IPaymentTemplate found = rulesDB.Find(4);
		Assert.Equal(new[] { "T", "F", "S" }, new[] { found.PaymentTemplateID, found.FrequencyID, found.SubmitMethodID });
		Assert.True(found.IsRulesDefined());
		Assert.False(rulesDB.Find(5).IsRulesDefined());
		// Record 9 is not in the file, yet Find gives an empty, undefined template rather than
		// null.
		IPaymentTemplate missing = rulesDB.Find(9);
		Assert.Equal(new[] { "", "", "" }, new[] { missing.PaymentTemplateID, missing.FrequencyID, missing.SubmitMethodID });
		Assert.False(missing.IsRulesDefined());
	}

	// Each row's template comes before a valid one, so a rejection must stop the scan.
	[Theory]
	[InlineData("Defined", 1, "T", "S", "F", true)]
	[InlineData("Defined", 1, "T", "", "", true)]
	[InlineData("Undefined", 1, "X", "NONE", "NONE", true)]
	[InlineData("Defined", 0, "T", "S", "F", false)]
	[InlineData("Defined", 1, "X", "S", "F", false)]
	[InlineData("Defined", 1, "T", "NONE", "F", false)]
	[InlineData("Defined", 1, "T", "OLD", "F", false)]
	[InlineData("Defined", 1, "T", "S", "NONE", false)]
	[InlineData("Defined", 1, "T", "S", "GONE", false)]
	public void ValidateRejectsAtTheFirstTemplateTheRulesRefuse(string status, int record, string id, string submitMethod, string frequency, bool valid)
	{
		// An Undefined template is expected to pass whatever its IDs are, including empty ones. A
		// Defined one is expected to fail for record 0, for an ID the rules lack (X), or for a
		// submit method or frequency that is unknown (NONE) or obsolete (OLD, GONE).
		IRulesDB rulesDB = Open(Item(record, 1, Template(status, id, submitMethod, frequency, "")), Item(2, 1, Template("Defined", "T", "S", "F", "")));
		Assert.Equal(valid, rulesDB.Validate());
	}

	[Fact]
	public void RulesDataSyncResetsUnknownTemplatesClearsInvalidIDsAndWritesTheRulesVersion()
	{
		IRulesDB rulesDB = Open(
			Item(1, 1, Template("Defined", "X", "S", "F", "Kept")),
			Item(2, 1, Template("Defined", "X", "S", "F", "")),
			Item(3, 1, Template("Undefined", "", "", "", "PaymentTemplate_copy1")),
			Item(4, 1, Template("Defined", "T", "OLD", "F", "")),
			Item(5, 1, Template("Defined", "T", "S", "GONE", "")));
		rulesDB.RulesDataSync();

		Assert.Equal(7, (int)XDocument.Load(companyFile).Root.Attribute("rulesVersion"));
		foreach (int record in new[] { 1, 2 })
		{
			XElement reset = Saved(record);
			Assert.Equal(new[] { "Undefined", "", "", "" }, new[] { "status", "id", "submitMethod", "frequency" }.Select(a => (string)reset.Attribute(a)));
		}
		Assert.Equal("Kept", (string)Saved(1).Attribute("name"));
		// Record 2 was reset and had no name, and copy1 is already taken by record 3, so the
		// expected name is copy2, while record 1 keeps Kept.
		Assert.Equal("PaymentTemplate_copy2", (string)Saved(2).Attribute("name"));
		// Only the obsolete ID is cleared, and the valid one beside it stays.
		Assert.Equal(new[] { "", "F" }, new[] { (string)Saved(4).Attribute("submitMethod"), (string)Saved(4).Attribute("frequency") });
		Assert.Equal(new[] { "S", "" }, new[] { (string)Saved(5).Attribute("submitMethod"), (string)Saved(5).Attribute("frequency") });
		Assert.True(rulesDB.Validate());
	}

	[Fact]
	public void CreatePaymentTemplateCreatesOnceThenFindsIt()
	{
		IRulesDB rulesDB = Open(Item(6, 1, ""));
		bool isNew;
		// The template ID is the item's record number, 6, on both calls, so only isNew tells a
		// creation from a find.
		Assert.Equal(6, rulesDB.CreatePaymentTemplate(6, out isNew));
		Assert.True(isNew);
		Assert.Equal(6, rulesDB.CreatePaymentTemplate(6, out isNew));
		Assert.False(isNew);
		Assert.NotNull(Saved(6));
	}

	[Fact]
	public void OnAboutToCloseReleasesTheConnectionAndReturnsFalse()
	{
		IRulesDB rulesDB = Open(Item(1, 101, ""));
		// The adapter is used once before it is asked to close.
		rulesDB.GetTaxLawIDList();
		Assert.False(rulesDB.OnAboutToClose());
	}
}
