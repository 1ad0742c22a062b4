/*
 * Hands out a new QBDBAdapter behind the IRulesDB interface on every call; no instance is cached
 * or shared.
 */
using Intuit.Payroll.RulesDB.Api;
using System.Runtime.InteropServices;

namespace Intuit.Payroll.Integration.Rules.QB.DB.Api
{
	//
	// RulesDBFactory class creates a RulesDB engine.
	//
	[ComVisible(false)]
	public sealed class RulesDBFactory
	{
		public static IRulesDB CreateRulesDB()
		{
			return new Impl.QBDBAdapter();
		}
	}
}
