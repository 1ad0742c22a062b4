// Stand-in for the payroll rules engine's API, not the engine's code: the members the adapter
// calls. RulesObjectBroker reads the current rules from the XML file that RulesFile names:
// <rules version="N"><template id="T"><submit id="S" obsolete="true"/><frequency id="F"/></template></rules>
using System.Collections;
using System.Linq;
using System.Xml.Linq;
using Intuit.Payroll.Rules.Util;

namespace Intuit.Payroll.RulesDB.Api
{
	public interface IRulesDB
	{
		bool OnAboutToClose();
		IRulesList GetTaxLawIDList();
		IPaymentTemplate Find(long paymentTemplateExportableID);
		bool Validate();
		void RulesDataSync();
		long CreatePaymentTemplate(long payrollItemRecordNumber, out bool isNew);
	}

	public interface IPaymentTemplate
	{
		string PaymentTemplateID { get; }
		string FrequencyID { get; }
		string SubmitMethodID { get; }
		bool IsRulesDefined();
	}
}

namespace Intuit.Payroll.Rules.Util
{
	public interface IRulesList : IList
	{
	}

	public sealed class RulesListFactory
	{
		private class RulesList : ArrayList, IRulesList
		{
		}

		public static IRulesList CreateRulesList()
		{
			return new RulesList();
		}
	}
}

namespace Intuit.Payroll.Rules.Api
{
	public interface IRulesInfo
	{
		int VersionNumber { get; }
		IRulesPaymentTemplate GetPaymentTemplate(string paymentTemplateID);
	}

	public interface IRulesPaymentTemplate
	{
		string PaymentTemplateID { get; }
		ISubmitMethod GetSubmitMethod(string submitMethodID);
		IPaymentFrequency GetPaymentFrequency(string frequencyID);
	}

	public interface ISubmitMethod
	{
		bool IsObsolete { get; }
	}

	public interface IPaymentFrequency
	{
		bool IsObsolete { get; }
	}

	public sealed class RulesObjectBroker
	{
		// The setting: the path of the rules file.
		public static string RulesFile;

		private static readonly RulesObjectBroker instance = new RulesObjectBroker();

		public static RulesObjectBroker GetInstance()
		{
			return instance;
		}

		public IRulesInfo GetRulesInfo()
		{
			return new RulesInfo(XDocument.Load(RulesFile).Root);
		}

		// One class answers for the rules, a template, a submit method or a frequency: each is the
		// element that the file gives it.
		private class RulesInfo : IRulesInfo, IRulesPaymentTemplate, ISubmitMethod, IPaymentFrequency
		{
			private readonly XElement element;

			public RulesInfo(XElement element)
			{
				this.element = element;
			}

			public int VersionNumber { get { return (int)element.Attribute("version"); } }
			public string PaymentTemplateID { get { return (string)element.Attribute("id"); } }
			public bool IsObsolete { get { return (bool?)element.Attribute("obsolete") ?? false; } }

			public IRulesPaymentTemplate GetPaymentTemplate(string paymentTemplateID) { return Child("template", paymentTemplateID); }
			public ISubmitMethod GetSubmitMethod(string submitMethodID) { return Child("submit", submitMethodID); }
			public IPaymentFrequency GetPaymentFrequency(string frequencyID) { return Child("frequency", frequencyID); }

			private RulesInfo Child(string name, string id)
			{
				XElement child = element.Elements(name).FirstOrDefault(e => (string)e.Attribute("id") == id);
				return child == null ? null : new RulesInfo(child);
			}
		}
	}
}
