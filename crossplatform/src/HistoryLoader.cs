/*
 * Builds a list of head descriptors (IStorageQuota) for every id returned by
 * Credentials.GetAllIds, all inside one transaction run by the migrator. LoadAllHeads first tries
 * LoadTreeHeads for each id, then LoadFallbackHeads for ids that gave nothing, and finally
 * discards ids that neither pass covered. LoadTreeHeads groups link records by Kind with
 * GroupByRevision and compares the extent set of settings.Version (the parentKey) against every
 * other Kind's set. The NameFlag bits of the two order records then pick which Build method makes
 * the descriptor. CompareResults and SortResults rank the finished descriptors by their concrete
 * type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using syrinex.logger;
using syrinex.orm.dbinterface;

internal class HistoryLoader {
  /// <summary>
  /// Bit tested on the Status of order, permission and author records; whether it is set or clear
  /// decides which descriptor type, if any, is built.
  /// </summary>
  private const int NameFlag = 1;

  private DbBackedSettings settings;
  private TransactionalDbStore store;
  private SchemaMigrator migrator;

  internal HistoryLoader(VfsStorage provider, DbBackedSettings dbSettings) {
    settings = dbSettings;
    // Supplies the (node id, names) pair that every descriptor copies into Length and FileNames.
    store = provider.PathIds;
    // Runs the transaction and exposes the tables (Credentials, Roles, Groups, Tokens and others)
    // that each helper reads through the same conn/txn.
    migrator = provider.GetTransactionRunner();
  }

  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal IStorageQuota[] LoadAllHeads() {
    var prefix = Logger.GetLogPrefix();
    Logger.Info3(prefix, "getting all tree heads");
    // Passed to every helper as parentKey, so all comparisons are made from this one Kind's point
    // of view.
    var front = settings.Version;
    var front_list = new List<IStorageQuota>();
    migrator.RunInTransaction((conn, txn) => {
      var node_ids = migrator.Credentials.GetAllIds(conn, txn);
      // Index-aligned with node_ids; it becomes true once either pass adds at least one descriptor
      // for that id.
      var node_resp_to_front = new bool[node_ids.Length]; // default false
      for(int idx = 0; idx < node_ids.Length; ++idx) {
        // Exceptions thrown by LoadTreeHeads for a missing order record leave the lambda, so no
        // further ids are processed.
        var proof = LoadTreeHeads(prefix, conn, txn, front, node_ids[idx]);
        if (proof.Count > 0) {
          front_list.AddRange(proof);
          node_resp_to_front[idx] = true;
        }
      }

      // The second pass only visits ids the first pass left empty, so no id gets both tree heads
      // and fallback heads.
      for (int idx = 0; idx < node_ids.Length; ++idx) {
        if (node_resp_to_front[idx]) {
          continue;
        }

        var proof = LoadFallbackHeads(prefix, conn, txn, front, node_ids[idx]);
        if (proof.Count > 0) {
          front_list.AddRange(proof);
          node_resp_to_front[idx] = true;
        }
      }

      // This runs only after both passes, because only then is each flag final; every id that
      // produced nothing is passed to Discard with false.
      for(int idx = 0; idx < node_ids.Length; ++idx) {
        if (!node_resp_to_front[idx]) {
          migrator.Credentials.Discard(conn, txn, node_ids[idx], false);
        }
      }
    });
    // front_list is filled inside the lambda, so its count is read after RunInTransaction has
    // returned.
    Logger.Info3(prefix, "returning " + front_list.Count + " front nodes");
    return front_list.ToArray();
  }

  /// <summary>
  /// Splits records into runs of adjacent equal Kind and turns each run's (Index, Position) pairs
  /// into one ExtentSet. records must be non-empty, since records[0] is read first. Runs are not
  /// merged: for Kinds [3,3,5,3], ret[3] is first set from the two leading records and then
  /// overwritten by the single last one.
  /// </summary>
  public Dictionary<int, ExtentSet> GroupByRevision(List<IndexedRecord> records) {
    var ret = new Dictionary<int, ExtentSet>();
    var curr_glsn = records[0].Kind;
    var proofs = new List<AddressResult>();
    foreach (var item in records) {
      if (item.Kind != curr_glsn) {
        var proof = new ExtentSet(proofs);
        ret[curr_glsn] = proof;
        proofs.Clear();
        curr_glsn = item.Kind;
      }
      proofs.Add(new AddressResult{ Index = item.Index, Total = item.Position});
    }
    // Flushes the final run, which is never empty when records has any element.
    if (proofs.Count > 0) {
      var proof = new ExtentSet(proofs);
      ret[curr_glsn] = proof;
    }
    return ret;
  }

  /// <summary>
  /// Picks the shipment with the largest Offset (First breaks ties by list order) and uses its
  /// Target together with whether parentKey has an author entry with NameFlag clear. Dark with no
  /// such entry yields a BasicDescriptor, Light with one yields a MinimalDescriptor, and every
  /// other combination returns an empty list.
  /// </summary>
  private List<IStorageQuota> LoadFallbackHeads(string prefix, DBConn conn, DBTxn txn, int parentKey, long sequenceId) {
    var glsn = migrator.Tags.GetShipments(conn, txn, sequenceId);
    var front_list = new List<IStorageQuota>();
    if (glsn.Count == 0) {
      return front_list;
    }
    var max_glsn = glsn.Max(x => x.Offset);
    var highest_glsn = glsn.First(g => g.Offset == max_glsn);
    var authors = migrator.Permissions.LoadEntriesByOwner(conn, txn, sequenceId);
    var author = authors.FirstOrDefault(a => a.Kind == parentKey);
    bool is_current_node = author != null && ((author.Status & NameFlag) == 0);
    if (highest_glsn.Target == ThemeMode.Dark && !is_current_node) {
      var (node_id, root_rmd160) = store.GetSequenceNamesWithId(sequenceId);
      var node_root_sig = new BasicDescriptor {
        Length = node_id,
        FileNames = root_rmd160,
        Timestamp = authors.Select(x => x.Size).DefaultIfEmpty().Max(),
      };
      front_list.Add(node_root_sig);
    }
    if (highest_glsn.Target == ThemeMode.Light && is_current_node) {
      var (node_id, name_rmd160) = store.GetSequenceNamesWithId(sequenceId);
      var name_sig = new MinimalDescriptor {
        Length = node_id,
        FileNames = name_rmd160,
      };
      front_list.Add(name_sig);
    }

    return front_list;
  }

  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  private List<IStorageQuota> LoadTreeHeads(string prefix, DBConn conn, DBTxn txn, int parentKey, long sequenceId) {
    var front_list = new List<IStorageQuota>();
    var (node_id, root_rmd160) = store.GetSequenceNamesWithId(sequenceId);

    var root_node = migrator.Histories.FindById(conn, txn, node_id);
    // A non-directory root yields no tree heads, which leaves the id to the fallback pass.
    if (!root_node.IsDirectory) {
      return front_list;
    }

    // The candidate Kinds are parentKey plus the ids listed for the root's Owner; only links whose
    // Kind is among them are kept.
    var node_ids = new List<int> { parentKey };
    node_ids.AddRange(migrator.Drafts.ListIdsByName(conn, txn, root_node.Owner));
    var txns = migrator.Groups.LoadLinksByOwner(conn, txn, sequenceId).Where(t => node_ids.Contains(t.Kind)).ToList();

    if (txns.Count == 0) {
      // Returning empty here also hands the id to the fallback pass.
      Logger.error(prefix, "no txns found (in CSC) for "+sequenceId.ToString());
      return front_list;
    }

    var proof = GroupByRevision(txns);
    TransferRecord node_h;
    CachedRecord[] node_i;
    ExtentSet node_j;
    // When parentKey has no links, the order record with NameFlag clear and the strictly largest
    // Size is chosen, and the first one wins ties. Sizes 5 (flag set), 3 and 7 select the Kind
    // with 7. A result of 0 means nothing qualified.
    if (!proof.ContainsKey(parentKey)) {
      // no records of this node; use the listed node with the highest count
      var other_cb = migrator.Roles.GetOrdersByCustomer(conn, txn, sequenceId).Where(h => node_ids.Contains(h.Kind)).ToList();
      long highest_cb_count = 0;
      int node_w_highest_cb = 0;
      foreach (var h in other_cb) {
        if ((h.Status & NameFlag) == 0 && h.Size > highest_cb_count) {
          highest_cb_count = h.Size;
          node_w_highest_cb = h.Kind;
        }
      }
      if (node_w_highest_cb != 0) {
        var root_tip = BuildRootTip(prefix, conn, txn, parentKey, node_w_highest_cb, sequenceId, proof);
        WebHelpers.AddIfNotNull<IStorageQuota>(front_list, root_tip);
      }
      return front_list;
    }
    // From here on parentKey has links, so it must also have an order record; a missing one aborts
    // the whole load.
    node_h = migrator.Roles.FindOrder(conn, txn, sequenceId, parentKey);

    // handle cases where the target node is unknown
    if (node_h == null) {
      throw new Exception("target node cb not found for "+sequenceId.ToString() + " with proof "+parentKey.ToString());
    }

    // The parent's token records are built here but only BuildExtendedDescriptor reads them.
    node_i = migrator.Tokens.LoadRecordsByOwner(conn, txn, sequenceId, parentKey).Select(n => new CachedRecord{ Expiry = n.Modified, Attempts = n.Revision, Label = n.Name}).ToArray();
    node_j = proof[parentKey];

    // Compares the parent's extent set against each other Kind that has links.
    foreach(var p in WebHelpers.WhereNotEqual(proof.Keys, parentKey)) {
      var node_h_loop = migrator.Roles.FindOrder(conn, txn, sequenceId, p);
      var node_i_loop = migrator.Tokens.LoadRecordsByOwner(conn, txn, sequenceId, p).Select(n => new CachedRecord{ Expiry = n.Modified, Attempts = n.Revision, Label = n.Name}).ToArray();
      var node_j_loop = proof[p];
      if (node_h_loop == null) {
        throw new Exception("target node cb not found for "+sequenceId.ToString() + " with proof "+p.ToString());
      }

      bool node_h_is_name = (node_h.Status & NameFlag) != 0;
      bool node_h_loop_is_name = (node_h_loop.Status & NameFlag) != 0;


      if (node_j.IsIdenticalTo(node_j_loop))
        continue;
      // Skips the case where the other set lies inside the parent's set without covering it. It
      // goes on when the parent's set is covered by the other's, or when the other's is not
      // covered by the parent's.
      if (!(node_j.IsCoveredBy(node_j_loop) || !node_j_loop.IsCoveredBy(node_j))) {
        continue;
      }

      IStorageQuota e_;
      // The parent's extents are strictly inside the other's; the two NameFlag bits choose among
      // four descriptor kinds.
      if (node_j.IsCoveredBy(node_j_loop) && !node_j_loop.IsCoveredBy(node_j)) {
        if (node_h_loop_is_name && node_h_is_name) {
          // Both records are flagged, so the descriptor carries the union of both extent sets.
          var nodes_sig = new IndexedDescriptor{
            Length = node_id,
            FileNames = root_rmd160,
            Segments = ExtentSet.Union(node_j, node_j_loop),
          };
          WebHelpers.AddIfNotNull<IStorageQuota>(front_list, nodes_sig);
        } else if (node_h_loop_is_name) {
          e_ = BuildSizedDescriptor(prefix, conn, txn, parentKey, p, sequenceId, node_h, node_h_loop, node_i_loop, proof);
          WebHelpers.AddIfNotNull<IStorageQuota>(front_list, e_);
        } else if (node_h_is_name) {
          var h_sig = BuildRootTip(prefix, conn, txn, parentKey, p, sequenceId, proof);
          WebHelpers.AddIfNotNull<IStorageQuota>(front_list, h_sig);
        } else {
          var tip_root = BuildSizedFullDescriptor(prefix, conn, txn, parentKey, p, sequenceId, node_h, node_h_loop, node_i_loop, proof);
          WebHelpers.AddIfNotNull<IStorageQuota>(front_list, tip_root);
        }
      } else {
        // The remaining cases, where the parent's set is not strictly inside the other's.
        if (node_h_is_name && node_h_loop_is_name) {
          var nodes_sig = new IndexedDescriptor{
            Length = node_id,
            FileNames = root_rmd160,
            Segments = ExtentSet.Union(node_j, node_j_loop),
          };
          WebHelpers.AddIfNotNull<IStorageQuota>(front_list, nodes_sig);
        } else if (node_h_is_name && !node_h_loop_is_name) {
          var h_sig = BuildRootTip(prefix, conn, txn, parentKey, p, sequenceId, proof);
          WebHelpers.AddIfNotNull<IStorageQuota>(front_list, h_sig);
        } else if (!node_h_is_name && node_h_loop_is_name) {
          // A parent without the flag against a flagged other Kind produces no descriptor.
          continue;
        } else {
          e_ = BuildExtendedDescriptor(prefix, conn, txn, parentKey, p, sequenceId, node_h, node_h_loop, node_i, node_i_loop, proof);
          WebHelpers.AddIfNotNull<IStorageQuota>(front_list, e_);
        }
      }
    }

    return front_list;
  }

  /// <summary>
  /// Builds a FullDescriptor from otherKey's order record, its links and its token records. It
  /// returns null when that order record has NameFlag set.
  /// </summary>
  private IStorageQuota BuildRootTip(string prefix, DBConn conn, DBTxn txn, int parentKey, int otherKey, long sequenceId, Dictionary<int, ExtentSet> extents) {
    var node_ht = migrator.Roles.FindOrder(conn, txn, sequenceId, otherKey);
    var proof = migrator.Groups.LoadLinksByOwnerAndKind(conn, txn, sequenceId, otherKey).Select(t => new MetricsSnapshot{ Index = t.Index, Total = t.Position}).ToArray();
    var node_i = migrator.Tokens.LoadRecordsByOwner(conn, txn, sequenceId, otherKey).Select(n => new CachedRecord{ Expiry = n.Modified, Attempts = n.Revision, Label = n.Name}).ToArray();
    if ((node_ht.Status & NameFlag) == 0) {
        var root_node = store.GetSequenceNamesWithId(sequenceId);
        var node_id = root_node.Item1;
        var root_rmd160 = root_node.Item2;
      return new FullDescriptor{
        Length = node_id,
        FileNames = root_rmd160,
        Segments = proof,
        Fragments = node_i,
        Start = node_ht.Checksum,
        Timestamp = node_ht.Size,
      };
    }
    return null;
  }

  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  private IStorageQuota BuildExtendedDescriptor(string prefix, DBConn conn, DBTxn txn, int parentKey, int otherKey, long sequenceId, TransferRecord parentTransfer, TransferRecord otherTransfer, CachedRecord[] parentCache, CachedRecord[] otherCache, Dictionary<int, ExtentSet> extents) {
    // Both order records must exist and have NameFlag clear; the calling branch in LoadTreeHeads
    // is reached only in that case.
    if (otherTransfer == null || (otherTransfer.Status & NameFlag) != 0) {
      throw new InvalidOperationException("incorrect node_h_loop");
    }
    if (parentTransfer == null || (parentTransfer.Status & NameFlag) != 0) {
      throw new InvalidOperationException("incorrect node_h");
    }
    var node_s_proof = migrator.Groups.LoadLinksByOwnerAndKind(conn, txn, sequenceId, parentKey).Select(t => new MetricsSnapshot{ Index = t.Index, Total = t.Position}).ToArray();
    var node_t_proof = migrator.Groups.LoadLinksByOwnerAndKind(conn, txn, sequenceId, otherKey).Select(t => new MetricsSnapshot{ Index = t.Index, Total = t.Position}).ToArray();
    var root_node = store.GetSequenceNamesWithId(sequenceId);
    var node_id = root_node.Item1;
    var root_rmd160 = root_node.Item2;
    // Indexed directly; the caller passes only keys taken from the proof dictionary.
    var node_s = extents[parentKey];
    var node_t =  extents[otherKey];
    var node_x_proof = ExtentSet.Union(node_s, node_t);
    var front_node = new ExtendedDescriptor{
      Length = node_id,
      FileNames = root_rmd160,
      Created = parentTransfer.Checksum,
      Modified = parentTransfer.Size,
      Position = otherTransfer.Size,
      Blocks = otherCache,
      Children = node_x_proof,
    };
    // The smaller Size wins and ties go to the parent. A parent with Size 10 and another Kind with
    // Size 7 give IsLocked true, Priority otherKey and the other Kind's links as Parents.
    if (otherTransfer.Size < parentTransfer.Size) {
      front_node.IsLocked = true;
      front_node.Priority = otherKey;
      front_node.Parents = node_t_proof;
    } else {
      front_node.IsLocked = false;
      front_node.Priority = parentKey;
      front_node.Parents = node_s_proof;
    }
    return front_node;
  }

  /// <summary>
  /// Pairs the parent's Checksum and Size with the other Kind's links.
  /// </summary>
  private IStorageQuota BuildSizedDescriptor(string prefix, DBConn conn, DBTxn txn, int parentKey, int otherKey, long sequenceId, TransferRecord parentTransfer, TransferRecord otherTransfer, CachedRecord[] otherCache, Dictionary<int, ExtentSet> extents) {
    var node_t_proof = migrator.Groups.LoadLinksByOwnerAndKind(conn, txn, sequenceId, otherKey).Select(t => new MetricsSnapshot{ Index = t.Index, Total = t.Position}).ToArray();
    var root_node = store.GetSequenceNamesWithId(sequenceId);
    var node_id = root_node.Item1;
    var root_rmd160 = root_node.Item2;
    var nodes_sig = new SizedDescriptor{
      Length = node_id,
      FileNames = root_rmd160,
      Created = parentTransfer.Checksum,
      Modified = parentTransfer.Size,
      Segments = node_t_proof,
    };
    return nodes_sig;
  }

  /// <summary>
  /// Like BuildSizedDescriptor, but it also carries the other Kind's token records, Checksum and
  /// Size.
  /// </summary>
  private IStorageQuota BuildSizedFullDescriptor(string prefix, DBConn conn, DBTxn txn, int parentKey, int otherKey, long sequenceId, TransferRecord parentTransfer, TransferRecord otherTransfer, CachedRecord[] otherCache, Dictionary<int, ExtentSet> extents) {
    var node_t_proof = migrator.Groups.LoadLinksByOwnerAndKind(conn, txn, sequenceId, otherKey).Select(t => new MetricsSnapshot{ Index = t.Index, Total = t.Position}).ToArray();
    var root_node = store.GetSequenceNamesWithId(sequenceId);
    var node_id = root_node.Item1;
    var root_rmd160 = root_node.Item2;
    var nodes_sig = new SizedFullDescriptor{
      Length = node_id,
      FileNames = root_rmd160,
      Created = parentTransfer.Checksum,
      Modified = parentTransfer.Size,
      Segments = node_t_proof,
      Fragments = otherCache,
      Start = otherTransfer.Checksum,
      Timestamp =otherTransfer.Size,
    };
    return nodes_sig;
  }

  /// <summary>
  /// Basic and Minimal descriptors rank Greater than any other type. Between two Minimals, the one
  /// with the longer FileNames is Less. Among the rest, a SizedDescriptor is Greater than a
  /// non-Sized one, and everything else is Equal.
  /// </summary>
  internal CompareResult CompareResults(IStorageQuota first, IStorageQuota second) {
    var t_a_node_id = first is BasicDescriptor || first is MinimalDescriptor;
    var t_b_node_id = second is BasicDescriptor || second is MinimalDescriptor;
    if (t_a_node_id && !t_b_node_id) {
      return CompareResult.Greater;
    }
    if (t_b_node_id && !t_a_node_id) {
      return CompareResult.Less;
    }
    if (t_a_node_id) {
      if (first is MinimalDescriptor && second is MinimalDescriptor) {
        var a_name = (first as MinimalDescriptor).FileNames;
        var b_name = (second as MinimalDescriptor).FileNames;
        if (a_name.Length > b_name.Length) {
          return CompareResult.Less;
        }
        if (b_name.Length > a_name.Length) {
          return CompareResult.Greater;
        }
      }
      return CompareResult.Equal;
    }
    var t_a_node_h = first is SizedDescriptor;
    var t_b_node_h = second is SizedDescriptor;
    if (t_a_node_h && !t_b_node_h) {
      return CompareResult.Greater;
    }
    if (t_b_node_h && !t_a_node_h) {
      return CompareResult.Less;
    }
    return CompareResult.Equal;
  }

  /// <summary>
  /// Exchange sort done in place: each slot i is swapped with every later item it compares Greater
  /// than. For [Minimal, Full] the Minimal is Greater, so the result is [Full, Minimal].
  /// </summary>
  internal void SortResults(IStorageQuota[] items) {
    for(int i = 0; i < items.Length; ++i) {
      for(int j = i+1; j < items.Length; ++j) {
        if (CompareResults(items[i], items[j]) == CompareResult.Greater) {
          var tmp = items[i];
          items[i] = items[j];
          items[j] = tmp;
        }
      }
    }
  }

  /// <summary>
  /// The values follow the usual -1/0/1 comparison convention.
  /// </summary>
  internal enum CompareResult {
    Less = -1,
    Equal = 0,
    Greater = 1,
  }
}
