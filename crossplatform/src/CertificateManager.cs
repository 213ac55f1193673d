/*
 * Keeps the progress of a certificate order in one stored record: the constructor loads or creates
 * that record, and the record's Label holds a JSON copy of a CertificateInfo with the domain,
 * order location, retry count and one entry per DNS name being challenged. Each setter changes the
 * in-memory info and then writes the whole JSON back through Save inside a store transaction, so
 * the stored copy follows every change. Lookups by DNS name or by token use the first match only.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Certes;
using Certes.Acme;
using Newtonsoft.Json;

internal class CertificateManager
{
    private SchemaMigrator _store;
    private TaskRecord _state;
    private syrinex.letsencrypt.CertificateInfo _info;

    public CertificateManager()
    {
        _store = AppServices.AppServices
                                        .FileIndex
                                        .GetTransactionRunner();

        // LoadState must run first, because it fills _state, whose Label the next lines read.
        this._store.RunInTransaction(this.LoadState);

        var json = _state.Label;

        // An empty Label falls back to an empty info whose DnsObjects list is not null, so
        // AddChallenge can add to it.
        if (string.IsNullOrEmpty(json))
        {
            json = JsonConvert.SerializeObject(new syrinex.letsencrypt.CertificateInfo() { DnsObjects = new List<syrinex.letsencrypt.DnsInfo>() });
        }

        _info = JsonConvert.DeserializeObject<syrinex.letsencrypt.CertificateInfo>(json);
    }

    internal void SetStep(SyncOption step)
    {
        this._store.RunInTransaction((conn, txn) =>
        {
            // Uses _state.Id, so the record loaded by the constructor must exist.
            this._store.Pages.InsertStatus(conn, txn, step, _state.Id);
        });

        // The in-memory Priority changes only if the transaction call returns without throwing;
        // for example, a step whose value casts to 3 gives Priority 3.
        _state.Priority = (int)step;
    }

    internal TaskRecord GetState()
    {
        return _state;
    }

    internal void SetOrderAndDomain(Uri orderLocation, string domain)
    {
        // OriginalString keeps the URI text as given, so CreateOrderContext can rebuild the same
        // Uri later.
        _info.OrderLocation = orderLocation.OriginalString;
        _info.Domain = domain;

        Save();
    }

    private void Save()
    {
        // Every setter goes through here, and SaveInfo writes the whole serialized info rather
        // than only the changed field.
        _store.RunInTransaction(this.SaveInfo);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    internal object CreateOrderContext(AcmeContext context)
    {
        // Needs SetOrderAndDomain to have run first, because a null OrderLocation makes new Uri
        // throw.
        return Activator.CreateInstance(typeof(IOrderContext).Assembly.GetType(""), new object[] { context, new Uri(_info.OrderLocation) });
    }

    internal bool HasDnsRecord(string dnsName)
    {
        // The null-conditional on DnsObjects makes a missing list count as no record rather than
        // as an error.
        var dnsInfo = _info.DnsObjects?.Where(item => item.DnsName.Equals(dnsName, StringComparison.InvariantCulture))?.FirstOrDefault();

        if (dnsInfo == null || string.IsNullOrEmpty(dnsInfo.DnsName))
        {
            return false;
        }

        return true;
    }

    internal void AddChallenge(string dnsName, Uri challengeLocation, string challengeToken, string challengeType, string dnsTxt)
    {
        var dnsInfo = new syrinex.letsencrypt.DnsInfo();
        dnsInfo.DnsName = dnsName;
        dnsInfo.ChallengeToken = challengeToken;
        dnsInfo.ChallengeType = challengeType;
        dnsInfo.ChallengeLocation = challengeLocation.OriginalString;
        dnsInfo.DnsTxtRecord = dnsTxt;
        // IdDns 0 marks the entry as having no id yet, which is what IsDnsIdAssigned tests.
        dnsInfo.IdDns = 0;
        dnsInfo.Checked = false;

        // Duplicates are not checked, and a second entry with the same name is never reached by
        // the name lookups, which take the first match.
        _info.DnsObjects.Add(dnsInfo);

        Save();
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    internal object CreateChallengeContext(AcmeContext context, string dnsName)
    {
        var dnsInfo = _info.DnsObjects.Where(item => item.DnsName.Equals(dnsName, StringComparison.InvariantCulture))?.FirstOrDefault();

        // Rebuilds the challenge from the stored location, type and token; an unknown dnsName
        // leaves dnsInfo null, and this line then throws.
        return Activator.CreateInstance(typeof(IChallengeContext).Assembly.GetType(""), new object[] { context, new Uri(dnsInfo.ChallengeLocation), dnsInfo.ChallengeType, dnsInfo.ChallengeToken });
    }

    internal string GetDnsTxt(string dnsName)
    {
        var txtInfo = _info.DnsObjects.Where(item => item.DnsName.Equals(dnsName, StringComparison.InvariantCulture))?.FirstOrDefault();

        // Like the lookups below, this needs the name to have been added by AddChallenge, or
        // txtInfo is null.
        return txtInfo.DnsTxtRecord;
    }

    internal bool IsDnsIdAssigned(string dnsName)
    {
        var dnsInfo = _info.DnsObjects.Where(item => item.DnsName.Equals(dnsName, StringComparison.InvariantCulture))?.FirstOrDefault();

        if (dnsInfo == null || dnsInfo.IdDns == 0)
        {
            return false;
        }

        return true;
    }

    internal void SetDnsId(string dnsName, int idDns)
    {
        var dnsInfo = _info.DnsObjects.Where(item => item.DnsName.Equals(dnsName, StringComparison.InvariantCulture))?.FirstOrDefault();
        dnsInfo.IdDns = idDns;

        Save();
    }

    internal int GetDnsId(string dnsName)
    {
        var dnsInfo = _info.DnsObjects.Where(item => item.DnsName.Equals(dnsName, StringComparison.InvariantCulture))?.FirstOrDefault();

        return dnsInfo.IdDns;
    }

    internal void SetChecked(string dnsName, bool isChecked)
    {
        var dnsInfo = _info.DnsObjects.Where(item => item.DnsName.Equals(dnsName, StringComparison.InvariantCulture))?.FirstOrDefault();
        dnsInfo.Checked = isChecked;

        Save();
    }

    internal bool IsChecked(string dnsName)
    {
        var dnsInfo = _info.DnsObjects.Where(item => item.DnsName.Equals(dnsName, StringComparison.InvariantCulture))?.FirstOrDefault();

        if (dnsInfo == null || string.IsNullOrEmpty(dnsInfo.DnsName))
        {
            return false;
        }

        return dnsInfo.Checked;
    }

    internal void Reset()
    {
        // Deletes every stored row, then drops both in-memory copies, so GetState and GetDomain
        // return null afterwards.
        _store.RunInTransaction(this.DeleteState);
        _info = null;
        _state = null;
    }

    internal void SetChallengeStatus(string challengeToken, string status)
    {
        // Matches on the challenge token rather than on the DNS name.
        var dnsInfo = _info.DnsObjects.Where(item => item.ChallengeToken.Equals(challengeToken, StringComparison.InvariantCulture))?.FirstOrDefault();
        dnsInfo.ChallengeStatus = status;

        Save();
    }

    internal string GetDomain()
    {
        return _info?.Domain;
    }

    internal List<int> GetDnsIds()
    {
        // Unassigned entries give 0; for example, an entry with id 5 followed by an unassigned one
        // gives [5, 0].
        return _info.DnsObjects.Select(item => item.IdDns).ToList();
    }

    internal void SetChallengeTry(int challengeTry)
    {
        _info.ChallengeTry = challengeTry;

        Save();
    }

    internal int GetChallengeTry()
    {
        return _info.ChallengeTry;
    }

    private void LoadState(syrinex.orm.dbinterface.DBConn conn, syrinex.orm.dbinterface.DBTxn txn)
    {
        _state = _store.Pages.FindEntry(conn, txn);

        // With no stored record yet, this inserts one with Priority 0 and an empty-info JSON
        // Label, then reads it back so _state carries its stored Id.
        if (_state == null)
        {
            var json = JsonConvert.SerializeObject(new syrinex.letsencrypt.CertificateInfo() { DnsObjects = new List<syrinex.letsencrypt.DnsInfo>() });
            this._store.Pages.InsertEntry(conn, txn, new TaskRecord() { Priority = 0, Label = json });

            _state = _store.Pages.FindEntry(conn, txn);
        }
    }

    private void SaveInfo(syrinex.orm.dbinterface.DBConn conn, syrinex.orm.dbinterface.DBTxn txn)
    {
        var json = JsonConvert.SerializeObject(_info);
        // Tied to the loaded record through _state.Id.
        _store.Pages.InsertLink(conn, txn, json, _state.Id);
    }

    private void DeleteState(syrinex.orm.dbinterface.DBConn conn, syrinex.orm.dbinterface.DBTxn txn)
    {
        _store.Pages.DeleteAll(conn, txn);
    }
}
