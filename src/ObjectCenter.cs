/*
 * Keeps a registry of Unit objects keyed by their UID, guarded by a lock on the dictionary itself.
 * Callers can read all units, one unit by UID, or the units of an exact runtime type, and can add,
 * replace or remove them. The mutators call GetUnit, AddUnit and DeleteUnit while already holding
 * the lock, which works because C# monitors are reentrant for the same thread. A UID of 0 is never
 * stored, and exceptions inside the mutators are caught and dropped silently.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommonLib.Units;

namespace DllArchivingControl
{
    class ObjectCenter
    {
        /// <summary>
        /// A shared instance is created when the class is first used, and the public constructor
        /// still allows separate instances.
        /// </summary>
        protected static ObjectCenter m_Instance = new ObjectCenter();

        Dictionary<uint, Unit> m_lstUnit = null;

        public ObjectCenter()
        {
            m_lstUnit = new Dictionary<uint, Unit>();
        }

        /// <summary>
        /// Returns a copy taken under the lock, so the caller can iterate it while the store keeps
        /// changing.
        /// </summary>
        public List<Unit> ToList()
        {
            lock (m_lstUnit)
            {
                return m_lstUnit.Values.ToList();
            }
        }

        public Unit GetUnit(uint nUID)
        {
            try
            {
                lock (m_lstUnit)
                {
                    if (m_lstUnit.ContainsKey(nUID))
                    {
                        return m_lstUnit[nUID];
                    }
                }
            }
            catch (Exception e)
            {
                return null;
            }


            return null;
        }

        public List<Unit> GetUnits(Type type)
        {
            List<Unit> lstUnit = null;
            lock (m_lstUnit)
            {
                // Matches the exact runtime type only, so subclasses of type are left out; when
                // nothing matches, the result is an empty list rather than null.
                lstUnit = m_lstUnit.Where(kv => kv.Value.GetType() == type).Select(kv => kv.Value).ToList();
            }
            return lstUnit;
        }

        public virtual void UpdateUnit(Unit unit)
        {
            if (unit.m_nUID == 0)
            {
                return;
            }

            Unit oldUnit;
            try
            {
                lock (m_lstUnit)
                {
                    // Replacing works by deleting and then adding. AddUnit only calls back into
                    // UpdateUnit when the UID already exists, and here it has just been removed,
                    // so the mutual calls stop after one round.
                    oldUnit = GetUnit(unit.m_nUID);
                    if (oldUnit == null)
                    {
                        AddUnit(ref unit);
                        return;
                    }

                    DeleteUnit(unit.m_nUID);
                    AddUnit(ref unit);
                    return;

                }

            }
            catch (Exception e)
            {


            }

        }

        public void AddUnit(ref Unit unit)
        {
            try
            {
                if (unit.m_nUID != 0)
                {
                    lock (m_lstUnit)
                    {
                        if (GetUnit(unit.m_nUID) != null)
                        {
                            this.UpdateUnit(unit);
                            return;
                        }

                        m_lstUnit.Add(unit.m_nUID, unit);
                    }
                }
            }
            catch (Exception e)
            {


            }

        }

        public virtual void DeleteUnit(uint nUID)
        {
            Unit oldUnit;
            try
            {
                lock (m_lstUnit)
                {
                    oldUnit = this.GetUnit(nUID);
                    if (oldUnit == null)
                    {
                        return;
                    }
                    m_lstUnit.Remove(nUID);
                }
            }
            catch (Exception e)
            {


            }
        }

        public virtual void DeleteUnits(Type type)
        {
            try
            {
                lock (m_lstUnit)
                {
                    // GetUnits returns a separate list, so deleting entries during this loop does
                    // not alter the collection being enumerated.
                    List<Unit> lstUnit = GetUnits(type);
                    if (lstUnit != null)
                    {
                        foreach (Unit unit in lstUnit)
                        {
                            if (unit.m_nUID != 0)
                            {
                                DeleteUnit(unit.m_nUID);
                            }
                        }

                    }

                }

            }
            catch (Exception e)
            {


            }
        }
    }
}
