/*
 * Keeps a serialized list of RSRuleTable sources and answers lookups for their table data by name.
 * Registration ignores duplicates and reports whether the list changed. The explicit
 * IRSRuleTableMgr members accept only RSRuleTable instances and return false for any other source.
 * PurgeInvalidTables drops entries that are destroyed or were never assigned.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using RuleScript.Data;


namespace Lorbetor.Scripting
{

  /// <summary>
  /// Provides a repository of IRSRuleTableSource instances (be it RSRuleTable or a custom
  /// class implementing the interface). Intended to be a singleton.
  /// </summary>
  [DisallowMultipleComponent()]
  public class RSTableMgr : MonoBehaviour, IRSRuleTableMgr
  {

    [SerializeField]
    private List<RSRuleTable> m_TableSources = new List<RSRuleTable>();

    /// <summary>
    /// Yields lazily, so callers see the list as it is at enumeration time. Changing the list while
    /// it is being enumerated throws.
    /// </summary>
    public IEnumerable<RSRuleTableData> AllTables() {

      foreach(var tableSource in m_TableSources) {
        yield return tableSource.TableData;
      }
    }

    /// <summary>
    /// Returns the first source in list order whose data name matches exactly, or null when none
    /// does.
    /// </summary>
    public RSRuleTableData TableWithName(string inName) {

      foreach(var tableSource in m_TableSources) {
        if(tableSource.TableData.Name == inName) {
          return tableSource.TableData;
        }
      }

      return null;
    }

    public IEnumerable<RSRuleTableData> TablesWithName(string inName) {

      foreach(var tableSource in m_TableSources) {
        if(tableSource.TableData.Name == inName) {
          yield return tableSource.TableData;
        }
      }
    }

    public IEnumerable<RSRuleTable> AllTablesSources() {
      // Returns the live list itself, so callers see later registrations and removals.
      return m_TableSources;
    }

    public bool RegisterTableSource(RSRuleTable inTable) {
      if(!m_TableSources.Contains(inTable)) {
        m_TableSources.Add(inTable);
        return true;
      }
      return false;
    }

    public bool DeregisterTableSource(RSRuleTable inTable) {
      if(m_TableSources.Remove(inTable)) {
        return true;
      }
      return false;
    }

    IEnumerable<IRSRuleTableSource> IRSRuleTableMgr.AllTableSources() {
      return this.AllTablesSources();
    }

    bool IRSRuleTableMgr.RegisterTableSource(IRSRuleTableSource inTable) {
      var tableSource = inTable as RSRuleTable;
      if(null == tableSource) {
        return false;
      } else {
        return this.RegisterTableSource(tableSource);
      }
    }

    bool IRSRuleTableMgr.DeregisterTableSource(IRSRuleTableSource inTable) {
      var tableSource = inTable as RSRuleTable;
      if(null == tableSource) {
        return false;
      } else {
        return this.DeregisterTableSource(tableSource);
      }
    }

    internal bool PurgeInvalidTables() {
      bool removed = false;

      // Walks backwards so that RemoveAt does not shift entries not yet visited. Unity's bool
      // conversion treats destroyed objects as false.
      for(int i = m_TableSources.Count - 1; i >= 0; --i) {
        if(!m_TableSources[i]) {
          m_TableSources.RemoveAt(i);
          removed = true;
        }
      }

      return removed;
    }
  }
}
