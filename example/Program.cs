// Plays the host's part: points the stand-ins at a company file and a rules file and calls one job
// of the rules database adapter as the rules engine does, or runs the five event providers.
using System;
using System.IO;
using Intuit.Payroll.Integration.Rules.QB.DB.Api;
using Intuit.Payroll.Rules.Api;
using Intuit.Payroll.RulesDB.Api;

internal static class Program
{
	private const string Usage = "usage: Example.exe COMPANY RULES JOB [ARG]  (JOB: taxlaws, find ID, validate, sync, create RECORD, close)\n       Example.exe events";

	private static int Main(string[] args)
	{
		// The events mode opens no files and takes exactly one argument.
		if (args.Length == 1 && args[0] == "events")
		{
			Events.Run();
			return 0;
		}
		string job = args.Length > 2 ? args[2] : "";
		if (args.Length != ((job == "find" || job == "create") ? 4 : 3))
		{
			Console.Error.WriteLine(Usage);
			return 2;
		}

		// These are set before CreateRulesDB because a DefaultRulesSession reads CompanyFile when
		// it is constructed.
		DefaultRulesSession.CompanyFile = args[0];
		RulesObjectBroker.RulesFile = args[1];
		IRulesDB rulesDB = RulesDBFactory.CreateRulesDB();
		switch (job)
		{
			case "taxlaws":
				foreach (object taxLawID in rulesDB.GetTaxLawIDList())
					Console.WriteLine(taxLawID);
				break;
			case "find":
				// long.Parse throws FormatException for an ID that is not a whole number.
				IPaymentTemplate template = rulesDB.Find(long.Parse(args[3]));
				Console.WriteLine("PaymentTemplateID: " + template.PaymentTemplateID);
				Console.WriteLine("FrequencyID: " + template.FrequencyID);
				Console.WriteLine("SubmitMethodID: " + template.SubmitMethodID);
				Console.WriteLine("IsRulesDefined: " + template.IsRulesDefined());
				break;
			case "validate":
				Console.WriteLine(rulesDB.Validate());
				break;
			case "sync":
				rulesDB.RulesDataSync();
				Console.WriteLine("Synced " + args[0] + ", which now reads:");
				// The file is read back from disk to show what the sync wrote, such as the
				// rulesVersion attribute.
				Console.WriteLine(File.ReadAllText(args[0]));
				break;
			case "create":
				bool isNew;
				long templateID = rulesDB.CreatePaymentTemplate(long.Parse(args[3]), out isNew);
				Console.WriteLine("Payment template " + templateID + (isNew ? ", new" : ", found"));
				break;
			case "close":
				Console.WriteLine("OnAboutToClose returned " + rulesDB.OnAboutToClose());
				break;
			default:
				Console.Error.WriteLine(Usage);
				return 2;
		}
		return 0;
	}
}
