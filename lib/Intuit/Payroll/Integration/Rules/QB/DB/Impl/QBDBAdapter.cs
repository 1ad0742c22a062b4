/*
 * Implements IRulesDB over a COM rules database. Each public operation opens its own connection
 * through InitializeConnection, which fills the context, database, workspace and repository fields
 * in that order. It then works with the repository or workspace and, in its finally block,
 * releases each COM object it fetched and then the connection, so no reference outlives the call.
 * Exceptions are rethrown after this cleanup. Template checks go to RulesValidator and template
 * and item updates to RulesDataSyncer.
 */
using System;
using System.Runtime.InteropServices;
using Intuit.Payroll.RulesDB.Api;
using Intuit.Payroll.Rules.Util;
using Intuit.Payroll.Rules.Api;

namespace Intuit.Payroll.Integration.Rules.QB.DB.Impl
{
	[ClassInterface(ClassInterfaceType.None)] 
	public sealed class QBDBAdapter : IRulesDB
	{
		/// <summary>
		/// These four fields hold the connection only during one public call and are null between
		/// calls.
		/// </summary>
		private IRulesContext m_context = null;
		private IRulesDatabase m_database = null;
		private IRulesWorkspace m_workspace = null;
		private IRulesRepository m_repository = null;

		public QBDBAdapter()
		{
		}

		/// <summary>
		/// Initialize QB connection.
		/// </summary>
		private void InitializeConnection()
		{
			m_context = new DefaultRulesSession();
			// If the session reports no open connection, only m_context is set and the other three
			// fields stay null.
			if (((IRulesSession)m_context).IsConnectionOpened())
			{
				try
				{
					m_database = ((IRulesSession)m_context).GetDatabase();

					m_workspace = (IRulesWorkspace)m_database.OpenWorkspace();
					m_repository = (IRulesRepository)((IRulesRoot)m_workspace).GetRepository();
				}
				catch (Exception)
				{
					// A failure partway leaves some fields set, so all of them are released before
					// rethrowing, and none of the earlier COM references are kept.
					ReleaseConnection();
					throw;
				}
			}
		}

		/// <summary>
		/// Release the connection.
		/// </summary>
		private void ReleaseConnection()
		{
			// Released in the reverse of the order they were obtained, repository first and
			// session context last; nulling the fields afterwards lets ReleaseCOMObject skip them
			// if this runs again.
			ReleaseCOMObject(m_repository);
			ReleaseCOMObject(m_workspace);
			ReleaseCOMObject(m_database);
			ReleaseCOMObject(m_context);
			m_repository = null;
			m_workspace = null;
			m_database = null;
			m_context = null;
		}

		/// <summary>
		/// Decrements the wrapper's reference count through Marshal.ReleaseComObject and returns
		/// the new count, or 0 for null.
		/// </summary>
		private int ReleaseCOMObject(Object obj)
		{
			int iRefCount = 0;

			if (obj != null)
			{
				iRefCount = Marshal.ReleaseComObject(obj);
				if (iRefCount == 0)
					obj = null;
			}

			return iRefCount;
		}

		#region IRulesDB Members

		/// <summary>
		/// Release the connection before closing.
		/// </summary>
		/// <returns>Boolean</returns>
		public bool OnAboutToClose()
		{
			// Releases any open connection and always returns false.
			const bool AfterProcessThrough = false;

			ReleaseConnection();

			return AfterProcessThrough;
		}

		/// <summary>
		/// Get a list of the TaxLawIDs of the payroll items.
		/// </summary>
		/// <returns>IRulesList</returns>
		public IRulesList GetTaxLawIDList()
		{
			IItemListHandle itemList = null;
			ITaxLawRecord taxLawRecord = null;
			IRulesList taxLawIDList = RulesListFactory.CreateRulesList();
			try
			{
				InitializeConnection();
				itemList = m_repository.GetPayrollItems();
				int iCounter = 0;
				// Count() is read again on each pass, and each record is released as soon as its
				// ID has been read.
				while (iCounter < ((IPayrollItemCollection)itemList).Count())
				{
					taxLawRecord = (ITaxLawRecord)((IPayrollItemCollection)itemList).GetAt(iCounter);
					// Null records and records whose tax law ID is 0 are left out, so three items
					// with IDs 5, 0 and 7 yield the list 5, 7.
					if (taxLawRecord != null && ((IPayrollItem)taxLawRecord).GetTaxLawID() != 0)
					{
						taxLawIDList.Add(((IPayrollItem)taxLawRecord).GetTaxLawID());
					}
					ReleaseCOMObject(taxLawRecord);
					taxLawRecord = null;
					iCounter++;
				}
			}
			catch (Exception Ex)
			{
				throw Ex;
			}
			finally
			{
				ReleaseCOMObject(taxLawRecord);
				ReleaseCOMObject(itemList);
				ReleaseConnection();
			}
			return taxLawIDList;
		}

		/// <summary>
		/// Find PaymentTemplate with exportable id.
		/// </summary>
		/// <param name="paymentTemplateExportableID">paymentTemplateExportableID</param>
		/// <returns>IPaymentTemplate</returns>
		public IPaymentTemplate Find(long paymentTemplateExportableID)
		{
			IPaymentTemplate thePaymentTemplate = null;
			ITemplateCollection templateTable = null;
			ITemplateRecord templateRecord = null;
			try
			{
				InitializeConnection();
				templateTable = m_repository.GetTemplates();
				// A null record from FindByID still yields an adapter, one with empty IDs and
				// rules not defined.
				templateRecord = (ITemplateRecord)templateTable.FindByID(paymentTemplateExportableID);
				thePaymentTemplate = new PaymentTemplateAdapter(templateRecord);
			}
			catch (Exception ex)
			{
				throw ex;
			}
			finally
			{
				ReleaseCOMObject(templateRecord);
				ReleaseCOMObject(templateTable);
				ReleaseConnection();
			}

			return thePaymentTemplate;
		}

		public bool Validate()
		{
			// Starts true, so an empty table, or one with no defined templates, validates; only
			// templates whose rules are defined are checked, and the first invalid one ends the
			// loop with false.
			bool valid = true;

			ITemplateCollection templateTable = null;
			IPaymentTemplateData template = null;
			try
			{
				InitializeConnection();
				templateTable = m_repository.GetTemplates();
				int counter = 0;
				while (counter < templateTable.Count())
				{
					template = (IPaymentTemplateData)templateTable.GetAt(counter);
					if (template.GetRulesDefinedStatus() == RulesStatus.Defined)
						valid = RulesValidator.GetInstance().IsValid(template);

					ReleaseCOMObject(template);
					template = null;

					if (valid == false)
						break;
					counter++;
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
			finally
			{
				ReleaseCOMObject(template);
				ReleaseCOMObject(templateTable);
				ReleaseConnection();
			}
			return valid;
		}

		public void RulesDataSync()
		{
			IPayrollItemCollection payrollItems = null;
			ITemplateCollection templateTable = null;
			IPayrollItemRecord itemRecord = null;
			try
			{
				InitializeConnection();
				// Templates are synced before every payroll item is saved, and the rules property
				// tables are updated last with the current rules version number.
				RulesDataSyncer dataSyncer = new RulesDataSyncer();
				templateTable = m_repository.GetTemplates();
				dataSyncer.SyncTemplateList(templateTable);

				payrollItems = m_repository.GetPayrollItems();
				dataSyncer.SaveItemList(payrollItems);

				IRulesInfo ruleInfo = RulesObjectBroker.GetInstance().GetRulesInfo();
				itemRecord = (IPayrollItemRecord)((IRulesRoot)m_workspace).GetPayrollItemRecord();
				itemRecord.UpdateRulesPropertyTables(ruleInfo.VersionNumber);
			}
			catch (Exception ex)
			{
				throw ex;
			}
			finally
			{
				ReleaseCOMObject(itemRecord);
				ReleaseCOMObject(templateTable);
				ReleaseCOMObject(payrollItems);
				ReleaseConnection();
			}
		}

		/// <summary>
		/// CreatePaymentTemplate
		/// </summary>
		/// <param name="payrollItemRecordNumber">payrollItemRecordNumber</param>
		/// <param name="isNew">isNew</param>
		/// <returns>long</returns>
		public long CreatePaymentTemplate(long payrollItemRecordNumber, out bool isNew)
		{
			IPayrollItemRecord itemRecord = null;
			isNew = false;
			long result = 0;
			try
			{
				InitializeConnection();
				itemRecord = (IPayrollItemRecord)((IRulesRoot)m_workspace).GetPayrollItemRecord();
				// The record number is narrowed to int before the lookup, and isNew is filled in
				// by reference by this call.
				result = itemRecord.FindOrCreateByPayrollItemRecordNumber((int)payrollItemRecordNumber, ref isNew);
			}
			catch (Exception ex)
			{
				throw ex;
			}
			finally
			{
				ReleaseCOMObject(itemRecord);
				ReleaseConnection();
			}

			return result;
		}
		#endregion
	}
}
