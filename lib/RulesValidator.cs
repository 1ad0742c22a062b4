using System;

using Intuit.Payroll.Rules.Api;

/// <summary>
/// RulesValidator
/// </summary>
internal class RulesValidator
{
	// Single Ton
	private static RulesValidator g_instance = null;
	private RulesValidator()
	{

	}
	public static RulesValidator GetInstance()
	{
		if (g_instance == null)
		{
			g_instance = new RulesValidator();
		}
		return g_instance;
	}

	/// <summary>
	/// This method checks the validity status of a payment template.
	/// </summary>
	/// <param name="template"></param>
	/// <returns></returns>
	private bool Validate(IPaymentTemplateData template)
	{
		//The return variable defaults to True.
		bool IsValid = true;

		//If the input argument is Nothing or has no record number set the return value to False.
		if (template == null)
		{
			IsValid = false;
		}
		else if (template.GetPayrollItemRecordNumber() == 0)
		{
			IsValid = false;
		}

		return IsValid;
	}

	/// <summary>
	/// This method checks if an object reference is valid or not.
	/// </summary>
	/// <param name="obj">an object to check</param>
	/// <returns>true if the object is valid</returns>
	private bool CheckObjectValidity(IRulesPaymentTemplate obj)
	{
		bool isObjValid = true;
		if (obj == null)
		{
			isObjValid = false;
		}
		return isObjValid;
	}

	/// <summary>
	/// This method checks the template, its submit method and its frequency.
	/// </summary>
	/// <param name="template"></param>
	/// <returns></returns>
	public bool IsValid(IPaymentTemplateData template)
	{
		IRulesPaymentTemplate paymentTemplate = null;

		// Check whether the payment template provided exists.
		bool valid = Validate(template);

		if (valid)
		{
			IRulesInfo ruleInfo = RulesObjectBroker.GetInstance().GetRulesInfo();
			paymentTemplate = ruleInfo.GetPaymentTemplate(template.GetPaymentTemplateID());
		}

		if (valid)
		{
			valid = MatchesTemplateId(paymentTemplate, template.GetPaymentTemplateID());
		}

		// Check whether the Submit Method provided exists.
		if (valid)
		{
			valid = IsSubmitMethodValid(paymentTemplate, template.GetSubmitMethodID());
		}

		// Check whether the payment frequency provided exists.
		if (valid)
		{
			valid = IsFrequencyValid(paymentTemplate, template.GetPaymentFrequencyID());
		}

		return valid;
	}

	/// <summary>
	/// This function checks whether the provided Payment Template ID is valid or not.
	/// </summary>
	/// <param name="rulesTemplate"></param>
	/// <param name="templateID"></param>
	/// <returns></returns>
	public bool MatchesTemplateId(IRulesPaymentTemplate rulesTemplate, string templateID)
	{
		bool IsValid = CheckObjectValidity(rulesTemplate);
		if (IsValid)
		{
			IsValid = rulesTemplate.PaymentTemplateID == templateID;
		}
		return IsValid;
	}

	/// <summary>
	/// This function checks whether the provided Submit Method ID is valid or not.
	/// </summary>
	/// <param name="paymentTemplate"></param>
	/// <param name="submitMethodID"></param>
	/// <returns></returns>
	public bool IsSubmitMethodValid(IRulesPaymentTemplate paymentTemplate, string submitMethodID)
	{
		bool IsValid = CheckObjectValidity(paymentTemplate);
		if (IsValid)
		{
			if (submitMethodID.Length > 0)
			{
				ISubmitMethod theSubmitMethod = paymentTemplate.GetSubmitMethod(submitMethodID);
				if (theSubmitMethod != null)
				{
					IsValid = !theSubmitMethod.IsObsolete;
				}
				else
				{
					IsValid = false;
				}
			}
		}
		return IsValid;
	}

	/// <summary>
	/// This function checks whether the provided Payment frequncy ID is valid or not.
	/// </summary>
	/// <param name="paymentTemplate"></param>
	/// <param name="frequencyID"></param>
	/// <returns></returns>
	public bool IsFrequencyValid(IRulesPaymentTemplate paymentTemplate, string frequencyID)
	{
		bool IsValid = CheckObjectValidity(paymentTemplate);
		if (IsValid)
		{
			if (frequencyID.Length > 0)
			{
				IPaymentFrequency theFrequency = paymentTemplate.GetPaymentFrequency(frequencyID);
				if (theFrequency != null)
				{
					IsValid = !theFrequency.IsObsolete;
				}
				else
				{
					IsValid = false;
				}
			}
		}
		return IsValid;
	}
}
