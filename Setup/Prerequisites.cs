/*
 * Holds the prerequisites read from the settings XML and hands them out in the order they were
 * added; XmlSerializer fills a collection type like this one through its public Add method.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Collections;

namespace Setup
{
    public class Prerequisites : IEnumerable<Prerequisite>
    {
        List<Prerequisite> list = new List<Prerequisite>();

        public void Add(object obj)
        {
            // An object that is not a Prerequisite is added as null.
            list.Add(obj as Prerequisite);
        }

        #region IEnumerable<Prerequisite> Member

        public IEnumerator<Prerequisite> GetEnumerator()
        {
            return list.GetEnumerator();
        }

        #endregion

        #region IEnumerable Member

        IEnumerator IEnumerable.GetEnumerator()
        {
            return list.GetEnumerator();
        }

        #endregion
    }
}
