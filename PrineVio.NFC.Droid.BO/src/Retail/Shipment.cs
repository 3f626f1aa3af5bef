/*
 * A shipment for a tenant, holding its containers and a handheld UID. The container list is
 * created empty on first read, so reading Containers gives a list even after it was set to null.
 * IsPrepared and IsReady are true only when no container reports false, so a shipment with no
 * containers counts as both.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace PrineVio.NFC.Droid.BO.Retail
{
    public class Shipment
    {
        private string _Id;
        public string Id
        {
            get { return _Id; }
            set { _Id = value; }
        }
        private Tenant _Tenant;
        public Tenant Tenant
        {
            get { return _Tenant; }
            set { _Tenant = value; }
        }

        private IList<Container> _Containers;
        public IList<Container> Containers
        {
            // Lazily creates the list, so callers can add containers without creating one first.
            get { if (_Containers == null) { _Containers = new List<Container>(); } return _Containers; }
            set { _Containers = value; }
        }

        private string _HandheldUid;
        public string HandheldUid
        {
            get { return _HandheldUid; }
            set { _HandheldUid = value; }
        }

        public bool IsPrepared
        {
            get
            {
                var result = true;

                if (Containers != null)
                {
                    // ToList turns the IList into a List so Exists can be used; a single
                    // unprepared container makes the result false.
                    result = !Containers.ToList().Exists(c => c.IsPrepared == false);
                }

                return result;
            }
        }
        public bool IsReady
        {
            get
            {
                var result = true;

                if (Containers != null)
                {
                    result = !Containers.ToList().Exists(c => c.IsReady == false);
                }

                return result;
            }
        }
    }
}
