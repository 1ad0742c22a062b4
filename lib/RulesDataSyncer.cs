/*
 * Corrects stored payment templates and saves payroll items again against the current rules.
 * SyncTemplateList works in two passes. First it collects the payroll item record numbers of each
 * template whose rules are defined, releasing each COM object right away. Then it looks each one
 * up again and hands it to SyncTemplate. A template whose ID the rules do not know is reset to
 * undefined, with its name kept or a new one generated; otherwise an invalid submit method or
 * frequency is cleared and written back.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;

using Intuit.Payroll.Rules.Api;

//*************************************************************************
// RulesDataSyncer Implementation
//*************************************************************************
internal class RulesDataSyncer
{
	public RulesDataSyncer()
	{
	}

	//
	// Synchronizes the defined Payment Templates with the current rules
	//
	public void SyncTemplateList(ITemplateCollection theTable)
	{
		IPaymentTemplateData theTemplate = null;
		try
		{
			ArrayList recordNumbers = new ArrayList();

			int counter;

			// Scan Payment Templates and get the Record Numbers of the defined ones
			for (counter = 0; counter < theTable.Count(); counter++)
			{
				theTemplate = (IPaymentTemplateData)theTable.GetAt(counter);
				if (theTemplate.GetRulesDefinedStatus() == RulesStatus.Defined)
				{
					recordNumbers.Add(theTemplate.GetPayrollItemRecordNumber());
				}
				Marshal.ReleaseComObject(theTemplate);
				theTemplate = null;
			}

			// Synchronize the corresponding Payment Templates
			for (counter = 0; counter < recordNumbers.Count; counter++)
			{
				// A record number that FindByID no longer finds is skipped.
				int recordnumber = (int)recordNumbers[counter];
				theTemplate = (IPaymentTemplateData)theTable.FindByID(recordnumber);
				if (theTemplate != null)
				{
					SyncTemplate(theTable, theTemplate);
					Marshal.ReleaseComObject(theTemplate);
					theTemplate = null;
				}
			}
		}
		finally
		{
			// Non-null only when an exception left a template unreleased inside either loop.
			if (theTemplate != null)
				Marshal.ReleaseComObject(theTemplate);
		}
	}

	//
	// Checks a defined Payment Template against the rules.
	//
	// If the template is unknown to the rules it is reset and given a unique name.
	// An invalid submit method or frequency is cleared.
	//
	public void SyncTemplate(ITemplateCollection theTable, IPaymentTemplateData theTemplate)
	{
		bool changed = false;
		string submitMethodID = "";
		string frequencyID = "";

		if (theTemplate.GetRulesDefinedStatus() != RulesStatus.Defined)
			return;

		IRulesInfo ruleInfo = RulesObjectBroker.GetInstance().GetRulesInfo();
		IRulesPaymentTemplate rulesTemplate = ruleInfo.GetPaymentTemplate(theTemplate.GetPaymentTemplateID());
		// A rules template that is null or carries a different ID fails this check, and the stored
		// template is reset instead of patched.
		bool valid = RulesValidator.GetInstance().MatchesTemplateId(rulesTemplate, theTemplate.GetPaymentTemplateID());
		if (!valid)
		{
			AssignUniqueName(theTable, theTemplate);
			return;
		}

		submitMethodID = theTemplate.GetSubmitMethodID();
		// RulesValidator treats an empty submit method or frequency as valid, so only a non-empty
		// ID that is unknown or obsolete is cleared; the template is written only if one of the
		// two was cleared.
		valid = RulesValidator.GetInstance().IsSubmitMethodValid(rulesTemplate, submitMethodID);
		if (!valid)
		{
			changed = true;
			submitMethodID = "";
		}

		frequencyID = theTemplate.GetPaymentFrequencyID();
		valid = RulesValidator.GetInstance().IsFrequencyValid(rulesTemplate, frequencyID);
		if (!valid)
		{
			changed = true;
			frequencyID = "";
		}

		if (changed)
			UpdateTemplateFields(theTemplate, submitMethodID, frequencyID);
	}

	//
	// Saves all payroll items
	//
	public void SaveItemList(IPayrollItemCollection theList)
	{
		IPayrollItem theItem = null;
		try
		{
			int counter;
			for (counter = 0; counter < theList.Count(); counter++)
			{
				theItem = (IPayrollItem)theList.GetAt(counter);
				if (theItem != null)
				{
					SaveItem(theItem);
					Marshal.ReleaseComObject(theItem);
					theItem = null;
				}
			}
		}
		finally
		{
			if (theItem != null)
				Marshal.ReleaseComObject(theItem);
		}
	}

	//
	// Save a payroll item
	//
	public void SaveItem(IPayrollItem theItem)
	{
		try
		{
			// Each item goes through a begin, update and end cycle with no values changed here.
			theItem.BeginUpdate();
			theItem.Update();
			theItem.EndUpdate();
		}
		catch (Exception e)
		{
			throw e;
		}
	}

	//
	// Resets the Payment Template and makes sure it has a name
	//
	protected void AssignUniqueName(ITemplateCollection theTable, IPaymentTemplateData theTemplate)
	{
		try
		{
			string templateName = theTemplate.GetTemplateName();
			// An existing non-empty name is kept; only an empty one is replaced by a generated
			// name.
			if (templateName.Length == 0)
				templateName = GenerateUniqueName(theTable);

			theTemplate.BeginUpdate();

			// All four rule fields are cleared within one begin/end update, leaving the template
			// undefined.
			theTemplate.SetRulesDefinedStatus(RulesStatus.Undefined);
			theTemplate.SetPaymentTemplateID("");
			theTemplate.SetPaymentFrequencyID("");
			theTemplate.SetSubmitMethodID("");
			theTemplate.SetTemplateName(templateName);

			theTemplate.EndUpdate();
		}
		catch (Exception e)
		{
			throw e;
		}
	}

	/// <summary>
	/// Tries PaymentTemplate_copy1, then _copy2 and so on, returning the first name that
	/// ContainsName reports absent; with _copy1 and _copy2 taken it returns PaymentTemplate_copy3.
	/// A name longer than 50 characters is returned without that check.
	/// </summary>
	protected string GenerateUniqueName(ITemplateCollection theTable)
	{
		string templateName;

		int iCounter = 1;
		while (true)
		{
			templateName = string.Format("{0}_copy{1}", "PaymentTemplate", iCounter);
			if (templateName.Length > 50)
				break;

			iCounter++;
			if (!theTable.ContainsName(templateName))
				break;
		}

		return templateName;
	}

	protected void UpdateTemplateFields(IPaymentTemplateData theTemplate, string submitMethodID, string frequencyID)
	{
		try
		{
			theTemplate.BeginUpdate();

			theTemplate.SetSubmitMethodID(submitMethodID);
			theTemplate.SetPaymentFrequencyID(frequencyID);
			theTemplate.EndUpdate();
		}
		catch (Exception e)
		{
			throw e;
		}
	}
}
