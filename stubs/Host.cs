// Stand-in for the host program that holds the company file and serves it over COM, not the
// host's code. DefaultRulesSession opens the XML company file that CompanyFile names:
// <company rulesVersion="N">
//   <item record="1" taxLaw="101">
//     <template id="T" submitMethod="S" frequency="F" status="Defined" name="Name"/>
//   </item>
// </company>
// A payment template belongs to the payroll item that holds it, and its ID is that item's record
// number. EndUpdate, Update, UpdateRulesPropertyTables and a created template write the file back.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

public enum RulesStatus
{
	Undefined,
	Defined
}

public interface IRulesContext { }
public interface IRulesWorkspace { }
public interface IItemListHandle { }
public interface ITaxLawRecord { }
public interface ITemplateRecord { }

public interface IRulesSession
{
	bool IsConnectionOpened();
	IRulesDatabase GetDatabase();
}

public interface IRulesDatabase
{
	object OpenWorkspace();
}

public interface IRulesRoot
{
	object GetRepository();
	object GetPayrollItemRecord();
}

public interface IRulesRepository
{
	IPayrollItemCollection GetPayrollItems();
	ITemplateCollection GetTemplates();
}

public interface IPayrollItemCollection : IItemListHandle
{
	int Count();
	object GetAt(int index);
}

public interface IPayrollItem
{
	int GetTaxLawID();
	void BeginUpdate();
	void Update();
	void EndUpdate();
}

public interface ITemplateCollection
{
	int Count();
	object GetAt(int index);
	object FindByID(long id);
	bool ContainsName(string name);
}

public interface IPaymentTemplateData
{
	int GetPayrollItemRecordNumber();
	string GetPaymentTemplateID();
	string GetPaymentFrequencyID();
	string GetSubmitMethodID();
	string GetTemplateName();
	RulesStatus GetRulesDefinedStatus();
	void SetPaymentTemplateID(string id);
	void SetPaymentFrequencyID(string id);
	void SetSubmitMethodID(string id);
	void SetTemplateName(string name);
	void SetRulesDefinedStatus(RulesStatus status);
	void BeginUpdate();
	void EndUpdate();
}

public interface IPayrollItemRecord
{
	void UpdateRulesPropertyTables(int versionNumber);
	int FindOrCreateByPayrollItemRecordNumber(int payrollItemRecordNumber, ref bool isNew);
}

// The session on the company file; it also serves as its database, workspace and repository. Each
// of these is handed out as a new object on the same file: under Mono, `this` returned through an
// interface call is no longer a COM object.
public class DefaultRulesSession : ComStandIn, IRulesContext, IRulesSession, IRulesDatabase, IRulesWorkspace, IRulesRoot, IRulesRepository, IPayrollItemRecord
{
	// The setting: the path of the company file.
	public static string CompanyFile;

	static DefaultRulesSession() { Register(); }

	private readonly string path = CompanyFile;
	private readonly XDocument company;

	public DefaultRulesSession()
	{
		if (File.Exists(path))
			company = XDocument.Load(path);
	}

	private DefaultRulesSession(DefaultRulesSession session)
	{
		path = session.path;
		company = session.company;
	}

	internal void Save()
	{
		company.Save(path);
	}

	public bool IsConnectionOpened() { return company != null; }
	public IRulesDatabase GetDatabase() { return new DefaultRulesSession(this); }
	public object OpenWorkspace() { return new DefaultRulesSession(this); }
	public object GetRepository() { return new DefaultRulesSession(this); }
	public object GetPayrollItemRecord() { return new DefaultRulesSession(this); }

	public IPayrollItemCollection GetPayrollItems()
	{
		return new PayrollItemList(this, company.Root.Elements("item").ToList());
	}

	public ITemplateCollection GetTemplates()
	{
		return new TemplateTable(this, company.Root.Elements("item").Elements("template").ToList());
	}

	public void UpdateRulesPropertyTables(int versionNumber)
	{
		company.Root.SetAttributeValue("rulesVersion", versionNumber);
		Save();
	}

	public int FindOrCreateByPayrollItemRecordNumber(int payrollItemRecordNumber, ref bool isNew)
	{
		XElement item = company.Root.Elements("item").First(i => (int)i.Attribute("record") == payrollItemRecordNumber);
		isNew = item.Element("template") == null;
		if (isNew)
		{
			item.Add(new XElement("template"));
			Save();
		}
		return payrollItemRecordNumber;
	}
}

public class PayrollItemList : ComStandIn, IPayrollItemCollection
{
	static PayrollItemList() { Register(); }

	private readonly DefaultRulesSession session;
	private readonly List<XElement> items;

	public PayrollItemList(DefaultRulesSession session, List<XElement> items)
	{
		this.session = session;
		this.items = items;
	}

	public int Count() { return items.Count; }
	public object GetAt(int index) { return new PayrollItem(session, items[index]); }
}

public class PayrollItem : ComStandIn, IPayrollItem, ITaxLawRecord
{
	static PayrollItem() { Register(); }

	private readonly DefaultRulesSession session;
	private readonly XElement item;

	public PayrollItem(DefaultRulesSession session, XElement item)
	{
		this.session = session;
		this.item = item;
	}

	public int GetTaxLawID() { return (int?)item.Attribute("taxLaw") ?? 0; }
	public void BeginUpdate() { }
	public void Update() { session.Save(); }
	public void EndUpdate() { session.Save(); }
}

public class TemplateTable : ComStandIn, ITemplateCollection
{
	static TemplateTable() { Register(); }

	private readonly DefaultRulesSession session;
	private readonly List<XElement> templates;

	public TemplateTable(DefaultRulesSession session, List<XElement> templates)
	{
		this.session = session;
		this.templates = templates;
	}

	public int Count() { return templates.Count; }
	public object GetAt(int index) { return new TemplateRecord(session, templates[index]); }

	public object FindByID(long id)
	{
		XElement template = templates.FirstOrDefault(t => (long)t.Parent.Attribute("record") == id);
		return template == null ? null : new TemplateRecord(session, template);
	}

	public bool ContainsName(string name)
	{
		return templates.Any(t => (string)t.Attribute("name") == name);
	}
}

public class TemplateRecord : ComStandIn, ITemplateRecord, IPaymentTemplateData
{
	static TemplateRecord() { Register(); }

	private readonly DefaultRulesSession session;
	private readonly XElement template;

	public TemplateRecord(DefaultRulesSession session, XElement template)
	{
		this.session = session;
		this.template = template;
	}

	private string Get(string name) { return (string)template.Attribute(name) ?? ""; }
	private void Set(string name, object value) { template.SetAttributeValue(name, value); }

	public int GetPayrollItemRecordNumber() { return (int)template.Parent.Attribute("record"); }
	public string GetPaymentTemplateID() { return Get("id"); }
	public string GetPaymentFrequencyID() { return Get("frequency"); }
	public string GetSubmitMethodID() { return Get("submitMethod"); }
	public string GetTemplateName() { return Get("name"); }
	public RulesStatus GetRulesDefinedStatus() { return Get("status") == "Defined" ? RulesStatus.Defined : RulesStatus.Undefined; }
	public void SetPaymentTemplateID(string id) { Set("id", id); }
	public void SetPaymentFrequencyID(string id) { Set("frequency", id); }
	public void SetSubmitMethodID(string id) { Set("submitMethod", id); }
	public void SetTemplateName(string name) { Set("name", name); }
	public void SetRulesDefinedStatus(RulesStatus status) { Set("status", status); }
	public void BeginUpdate() { }
	public void EndUpdate() { session.Save(); }
}
