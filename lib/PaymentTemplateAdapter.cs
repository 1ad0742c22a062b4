/*
 * Wraps a template record as an IPaymentTemplate by copying its template ID, frequency ID, submit
 * method ID and rules-defined flag once, in the constructor; later changes to the record are not
 * seen, and the record is not used after construction.
 */
using Intuit.Payroll.RulesDB.Api;

//
// RuleDB IPaymentTemplate "interface" implementation
//
internal class PaymentTemplateAdapter : IPaymentTemplate
{
	//
	// Members
	//
	private string paymentTemplateID		= "";
	private string frequencyID				= "";
	private string submitMethodID			= "";
	private bool rulesDefined				= false;

	//
	// Constructor(s)
	//
	public PaymentTemplateAdapter(ITemplateRecord theTemplate)
	{
		// A null record leaves the defaults: three empty strings and rules not defined.
		if (theTemplate != null)
		{
			paymentTemplateID	= ((IPaymentTemplateData)theTemplate).GetPaymentTemplateID();
			frequencyID			= ((IPaymentTemplateData)theTemplate).GetPaymentFrequencyID();
			submitMethodID		= ((IPaymentTemplateData)theTemplate).GetSubmitMethodID();
			rulesDefined		= ((IPaymentTemplateData)theTemplate).GetRulesDefinedStatus() == RulesStatus.Defined;
		}
	}

	//
	// IPaymentTemplate implementation
	//
	string IPaymentTemplate.PaymentTemplateID
	{
		get { return paymentTemplateID;}
	}

	string IPaymentTemplate.FrequencyID
	{
		get { return frequencyID; }
	}

	string IPaymentTemplate.SubmitMethodID
	{
		get { return submitMethodID; }
	}

	//
	// IsRulesDefined method that indicates the Payment Template  is configured 
	// or not configured.
	//
	public bool IsRulesDefined()
	{
		return rulesDefined;
	}
}
