/*
 * Classifies the local node's copy of a page against the other listed nodes and returns that state
 * together with the local and closest page records. Page and attachment records for one owner are
 * loaded inside a migrator transaction, narrowed to the listed ids, and topped up with
 * caller-supplied extras. Attachments are grouped into an ExtentSet per id. FindClosestId picks
 * the best peer, CountAgreeingNodes counts peers matching the local set, and a fixed sequence of
 * status tests chooses the result. The nested context classes carry the ids that the LINQ
 * predicates read.
 */
using System;

internal class SyncStateResolver {
    
    private SchemaMigrator migrator;
    
    private HistoryLoader historyLoader;
    
    public SyncStateResolver(SchemaMigrator migrator, HistoryLoader historyLoader) {
        this.migrator = migrator;
        this.historyLoader = historyLoader;
    }
    
    /// <summary>
    /// pageId is the local node, and pageIds lists every node that counts, so its Count is the
    /// InSync target; either extras list may be null. The tests run in order and the first match
    /// wins. For example, with pageIds {1,2,3} and all three extent sets identical, the count is 3
    /// and InSync returns before any Status bit is read.
    /// </summary>
    public (syrinex.ui.helper.SyncStateEnum, TransferRecord, TransferRecord) ResolveSyncState(
                long ownerId, 
                int pageId, 
                System.Collections.Generic.List<int> pageIds, 
                System.Collections.Generic.List<TransferRecord> extraPages, 
                System.Collections.Generic.List<IndexedRecord> extraAttachments) {
        // The context is filled before RunInTransaction because LoadRecords reads ownerId and
        // pageIds from it and fills pages and attachments.
        SyncContext context = new SyncContext();
        context.resolver = this;
        context.ownerId = ownerId;
        context.pageIds = pageIds;
        context.pageId = pageId;
        context.pages = null;
        context.attachments = null;
        this.migrator.RunInTransaction(context.LoadRecords);
        // Extras must match both the owner Id and a listed Kind.
        if ((extraPages != null)) {
            context.pages.AddRange(System.Linq.Enumerable.Where(extraPages, context.IsOwnedPageListed));
        }
        if ((extraAttachments != null)) {
            context.attachments.AddRange(System.Linq.Enumerable.Where(extraAttachments, context.IsOwnedAttachmentListed));
        }
        // The keys of this dictionary are treated as node ids below: they are compared with pageId
        // and matched against page Kind.
        System.Collections.Generic.Dictionary<int, ExtentSet> extents = this.historyLoader.GroupByRevision(context.attachments);
        context.closestPageId = this.FindClosestId(context.pageId, extents, context.pages);
        // FirstOrDefault yields null when no record has the id, and each later test allows for a
        // null record.
        TransferRecord localPage = System.Linq.Enumerable.FirstOrDefault(System.Linq.Enumerable.Where(context.pages, context.IsPageId));
        TransferRecord closestPage = System.Linq.Enumerable.FirstOrDefault(System.Linq.Enumerable.Where(context.pages, context.IsClosestPageId));
        int agreeingCount = this.CountAgreeingNodes(context.pageId, extents);
        if ((agreeingCount == context.pageIds.Count)) {
            return (syrinex.ui.helper.SyncStateEnum.InSync, localPage, closestPage);
        }
        else {
            // Missing is tested before Deleted and DeletionPending, and all three read bit 0 of
            // Status on the local and closest records.
            if (((context.pages != null) 
                        && this.IsMissing(context.pageId, context.closestPageId, localPage, closestPage))) {
                return (syrinex.ui.helper.SyncStateEnum.Missing, localPage, closestPage);
            }
            else {
                if (((localPage != null) 
                            && this.IsDeleted(context.pageId, context.closestPageId, localPage, closestPage))) {
                    return (syrinex.ui.helper.SyncStateEnum.Deleted, localPage, closestPage);
                }
                else {
                    // Trace: the local record has bit 0 set and the closest is another node with
                    // no record. IsMissing fails on the null closest record. IsDeleted fails
                    // because the ids differ and no closest record exists. IsDeletionPending needs
                    // local bit 0 clear, so the result falls to SyncNeeded.
                    if (this.IsDeletionPending(context.pageId, context.closestPageId, localPage, closestPage)) {
                        return (syrinex.ui.helper.SyncStateEnum.DeletionPending, localPage, closestPage);
                    }
                    else {
                        if (((context.pages != null) 
                                    && (context.pageId != context.closestPageId))) {
                            return (syrinex.ui.helper.SyncStateEnum.SyncNeeded, localPage, closestPage);
                        }
                        else {
                            // This is reached only when the closest id equals the local id. The
                            // result is NeedUploadNew if not all nodes agree and fewer records
                            // than listed nodes were found, otherwise NeedUpload.
                            if ((((context.pages != null) 
                                            && (agreeingCount < context.pageIds.Count)) 
                                            && (context.pages.Count < context.pageIds.Count))) {
                                return (syrinex.ui.helper.SyncStateEnum.NeedUploadNew, localPage, closestPage);
                            }
                            else {
                                return (syrinex.ui.helper.SyncStateEnum.NeedUpload, localPage, closestPage);
                            }
                        }
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Returns 0 when the local id has no set, even if other nodes agree among themselves.
    /// Otherwise the count starts at 1 for the local node and adds each other key whose set
    /// IsIdenticalTo the local one; for example, sets A, A, B with local A give 2.
    /// </summary>
    private int CountAgreeingNodes(int localId, System.Collections.Generic.Dictionary<int, ExtentSet> extents) {
        if ((extents.ContainsKey(localId) != true)) {
            // We have never seen this node.
            return 0;
        }
        ExtentSet local = extents[localId];
        int count = 1;
        foreach (int nodeId in WebHelpers.WhereNotEqual(extents.Keys, localId)) {
            ExtentSet other = extents[nodeId];
            if (local.IsIdenticalTo(other)) {
                count = (count + 1);
            }
        }
        // This is how many nodes we have seen with the same state we see.
        return count;
    }
    
    /// <summary>
    /// True only when the closest node differs, has a record with bit 0 clear, and the local record
    /// is absent or has bit 0 set.
    /// </summary>
    private bool IsMissing(int localId, int closestId, TransferRecord localPage, TransferRecord closestPage) {
        if (((localPage != null) 
                    && ((localPage.Status & 1) == 0))) {
            return false;
        }
        if ((closestId == localId)) {
            return false;
        }
        if (((closestPage == null) 
                    || ((closestPage.Status & 1) != 0))) {
            return false;
        }
        return true;
    }
    
    /// <summary>
    /// Requires a local record with bit 0 set; then true when the closest node is the local one or
    /// the closest record also has bit 0 set.
    /// </summary>
    private bool IsDeleted(int localId, int closestId, TransferRecord localPage, TransferRecord closestPage) {
        if (((localPage == null) 
                    || ((localPage.Status & 1) == 0))) {
            return false;
        }
        if ((closestId == localId)) {
            return true;
        }
        if (((closestPage != null) 
                    && ((closestPage.Status & 1) != 0))) {
            return true;
        }
        return false;
    }
    
    /// <summary>
    /// True only when the closest node differs, its record has bit 0 set, and the local record
    /// exists with bit 0 clear, which is the reverse of the IsMissing pattern.
    /// </summary>
    private bool IsDeletionPending(int localId, int closestId, TransferRecord localPage, TransferRecord closestPage) {
        if ((closestId == localId)) {
            return false;
        }
        if ((((closestPage != null) && ((closestPage.Status & 1) != 0)) 
                    && ((localPage != null) && ((localPage.Status & 1) == 0)))) {
            return true;
        }
        return false;
    }
    
    /// <summary>
    /// Starts from the local set (null if absent) and the local id. A candidate is skipped when the
    /// current best covers it but it does not cover the best. It replaces the best outright when no
    /// best exists or when it strictly covers the best. When both cover each other or neither does,
    /// record Size decides, so dictionary key order can change the result for sets that cannot be
    /// compared.
    /// </summary>
    private int FindClosestId(int localId, System.Collections.Generic.Dictionary<int, ExtentSet> extents, System.Collections.Generic.List<TransferRecord> pages) {
        ClosestSearchContext context = new ClosestSearchContext();
        ExtentSet closest = null;
        if ((extents.ContainsKey(localId) != false)) {
            closest = extents[localId];
        }
        context.closestId = localId;
        foreach (int nodeId in WebHelpers.WhereNotEqual(extents.Keys, localId)) {
            PageIdContext candidate = new PageIdContext();
            candidate.id = nodeId;
            ExtentSet other = extents[candidate.id];
            if (((closest == null) 
                        || (closest.IsCoveredBy(other) || (other.IsCoveredBy(closest) != true)))) {
                if (((closest == null) 
                            || (closest.IsCoveredBy(other) && (other.IsCoveredBy(closest) != true)))) {
                    closest = other;
                    context.closestId = candidate.id;
                }
                else {
                    // The cached delegate reads closestId at each call, so after a replacement it
                    // matches the new best id.
                    TransferRecord current = System.Linq.Enumerable.FirstOrDefault(System.Linq.Enumerable.Where(pages, context.closestFilter ?? (context.closestFilter = new System.Func<TransferRecord, bool>(context.MatchesClosestId))));
                    TransferRecord next = System.Linq.Enumerable.FirstOrDefault(System.Linq.Enumerable.Where(pages, candidate.MatchesId));
                    // A missing record counts as Size 0. A best of 10 loses to a candidate of 12,
                    // and equal sizes keep the current best.
                    if (((current == null 
                                ? 0 
                                : current.Size) 
                                < (next == null 
                                    ? 0 
                                    : next.Size))) {
                        closest = other;
                        context.closestId = candidate.id;
                    }
                }
            }
        }
        return context.closestId;
    }
    
    /// <summary>
    /// Holds the inputs and loaded lists for one ResolveSyncState call, so that its methods can be
    /// passed as delegates to RunInTransaction and LINQ.
    /// </summary>
    private sealed class SyncContext {
        
        public System.Collections.Generic.List<TransferRecord> pages;

        
        public SyncStateResolver resolver;
        
        public long ownerId;
        public System.Collections.Generic.List<int> pageIds;
        public System.Collections.Generic.List<IndexedRecord> attachments;
        public int pageId;
        public int closestPageId;
        /// <summary>
        /// Each filter delegate is created on first use and reused afterwards.
        /// </summary>
        public System.Func<TransferRecord, bool> pageFilter;
        public System.Func<IndexedRecord, bool> attachmentFilter;
        
        /// <summary>
        /// Runs inside the migrator's transaction and keeps only the rows whose Kind is in pageIds;
        /// the record Id is not checked here.
        /// </summary>
        internal void LoadRecords(syrinex.orm.dbinterface.DBConn connection, syrinex.orm.dbinterface.DBTxn transaction) {
            this.pages = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Where(this.resolver.migrator.Roles.GetOrdersByCustomer(connection, transaction, this.ownerId), this.pageFilter ?? (this.pageFilter = new System.Func<TransferRecord, bool>(this.IsPageIdListed))));
            this.attachments = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Where(this.resolver.migrator.Groups.LoadLinksByOwner(connection, transaction, this.ownerId), this.attachmentFilter ?? (this.attachmentFilter = new System.Func<IndexedRecord, bool>(this.IsAttachmentIdListed))));
        }
        
        internal bool IsPageIdListed(TransferRecord record) {
            return this.pageIds.Contains(record.Kind);
        }
        
        internal bool IsAttachmentIdListed(IndexedRecord record) {
            return this.pageIds.Contains(record.Kind);
        }
        
        internal bool IsOwnedPageListed(TransferRecord record) {
            return ((record.Id == this.ownerId) 
                        && this.pageIds.Contains(record.Kind));
        }
        
        internal bool IsOwnedAttachmentListed(IndexedRecord record) {
            return ((record.Id == this.ownerId) 
                        && this.pageIds.Contains(record.Kind));
        }
        
        internal bool IsPageId(TransferRecord record) {
            return (record.Kind == this.pageId);
        }
        
        internal bool IsClosestPageId(TransferRecord record) {
            return (record.Kind == this.closestPageId);
        }
    }
    
    /// <summary>
    /// Holds the running best id for FindClosestId, which MatchesClosestId reads at call time.
    /// </summary>
    private sealed class ClosestSearchContext {
        
        public int closestId;

        
        public System.Func<TransferRecord, bool> closestFilter;

        internal bool MatchesClosestId(TransferRecord record) {
            return record.Kind == this.closestId;
        }
    }
    
    /// <summary>
    /// A new instance is made per candidate, so each Where predicate sees that candidate's id.
    /// </summary>
    private sealed class PageIdContext {
        
        public int id;
        internal bool MatchesId(TransferRecord record) {
            return (record.Kind == this.id);
        }
    }
}
