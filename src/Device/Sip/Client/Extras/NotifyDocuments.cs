/*
 * Maps two XML notify documents to objects for XmlSerializer. The first is a resource list in the
 * rlmi namespace, whose resource elements each carry a name, a uri and one instance with id, state
 * and cid attributes. The second is a dialog-info document holding one dialog with its state, its
 * local identities and one remote identity. SipMessage.Extra picks list or dialoginfo by a part's
 * content type and deserializes the part's body into it. These types hold no state shared between
 * them. Where no explicit name is given, element and attribute names come from the lowercase class
 * and property names, so renaming those changes which XML they match.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Device.Sip.Utils;

namespace Device.Sip.Client.Extras
{
    /// <summary>
    /// XmlRoot gives no element name, so the root name is taken from the class name. The class must
    /// therefore stay named list to match the list root element of the rlmi namespace.
    /// </summary>
    [XmlType(AnonymousType = true, Namespace = "urn:ietf:params:xml:ns:rlmi")]
    [XmlRoot(Namespace = "urn:ietf:params:xml:ns:rlmi", IsNullable = false)]
    public class list
    {
        private listResource[] resourceField;

        private string uriField;

        /// <summary>
        /// An unsigned int, as the version counter keeps rising for as long as the subscription
        /// lives.
        /// </summary>
        private uint versionField;

        private bool fullStateField;

        /// <summary>
        /// XmlElement with no wrapper: each resource child directly under the list root becomes one
        /// array item, in document order.
        /// </summary>
        [XmlElement("resource")]
        public listResource[] resource
        {
            get { return this.resourceField; }
            set { this.resourceField = value; }
        }

        /// <summary>
        /// Kept as raw text, with no URI syntax checked.
        /// </summary>
        [XmlAttribute]
        public string uri
        {
            get { return this.uriField; }
            set { this.uriField = value; }
        }

        [XmlAttribute]
        public uint version
        {
            get { return this.versionField; }
            set { this.versionField = value; }
        }

        [XmlAttribute]
        public bool fullState
        {
            get { return this.fullStateField; }
            set { this.fullStateField = value; }
        }
    }


    /// <summary>
    /// Has no XmlRoot, so it is read only as a child of list. The name and instance members are
    /// child elements named after the properties, and uri is an attribute.
    /// </summary>
    [XmlType(AnonymousType = true, Namespace = "urn:ietf:params:xml:ns:rlmi")]
    public class listResource
    {

        private string nameField;

        private listResourceInstance instanceField;

        private string uriField;

        public string name
        {
            get
            {
                return this.nameField;
            }
            set
            {
                this.nameField = value;
            }
        }

        /// <summary>
        /// Mapped as one element, not an array.
        /// </summary>
        public listResourceInstance instance
        {
            get
            {
                return this.instanceField;
            }
            set
            {
                this.instanceField = value;
            }
        }

        [XmlAttribute]
        public string uri
        {
            get
            {
                return this.uriField;
            }
            set
            {
                this.uriField = value;
            }
        }
    }


    /// <summary>
    /// All three attributes are plain strings, so state is not checked against any set of values
    /// and a missing attribute stays null.
    /// </summary>
    [XmlType(AnonymousType = true, Namespace = "urn:ietf:params:xml:ns:rlmi")]
    public class listResourceInstance
    {

        private string idField;

        private string stateField;

        private string cidField;

        [XmlAttribute]
        public string id
        {
            get
            {
                return this.idField;
            }
            set
            {
                this.idField = value;
            }
        }

        [XmlAttribute]
        public string state
        {
            get
            {
                return this.stateField;
            }
            set
            {
                this.stateField = value;
            }
        }

        [XmlAttribute]
        public string cid
        {
            get
            {
                return this.cidField;
            }
            set
            {
                this.cidField = value;
            }
        }
    }
}

namespace Device.Sip.Client.Extras
{
    /// <summary>
    /// The root name dialog-info is given explicitly, so the class name can differ from it.
    /// Serializable and DesignerCategory play no part in XmlSerializer's mapping.
    /// </summary>
    [Serializable()]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true, Namespace = "urn:ietf:params:xml:ns:dialog-info")]
    [XmlRoot("dialog-info", Namespace = "urn:ietf:params:xml:ns:dialog-info", IsNullable = false)]
    public class dialoginfo
    {

        private dialoginfoDialog dialogField;

        /// <summary>
        /// An unsigned int, as the version counter keeps rising for as long as the subscription
        /// lives.
        /// </summary>
        private uint versionField;

        private string stateField;

        private string entityField;

        /// <summary>
        /// Mapped to a single dialog child element, not an array.
        /// </summary>
        public dialoginfoDialog dialog
        {
            get
            {
                return this.dialogField;
            }
            set
            {
                this.dialogField = value;
            }
        }

        [XmlAttribute()]
        public uint version
        {
            get
            {
                return this.versionField;
            }
            set
            {
                this.versionField = value;
            }
        }

        /// <summary>
        /// An attribute of the root, unlike the dialog's state, which is a child element.
        /// </summary>
        [XmlAttribute()]
        public string state
        {
            get
            {
                return this.stateField;
            }
            set
            {
                this.stateField = value;
            }
        }

        [XmlAttribute()]
        public string entity
        {
            get
            {
                return this.entityField;
            }
            set
            {
                this.entityField = value;
            }
        }
    }

    /// <summary>
    /// Here state is a child element while id and direction are attributes. The local member is an
    /// array under a wrapper element, but remote is a single wrapper with one identity.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [XmlType(AnonymousType = true, Namespace = "urn:ietf:params:xml:ns:dialog-info")]
    public class dialoginfoDialog
    {

        private string stateField;

        private dialoginfoDialogIdentity[] localField;

        private dialoginfoDialogRemote remoteField;

        private string idField;

        private string directionField;

        public string state
        {
            get
            {
                return this.stateField;
            }
            set
            {
                this.stateField = value;
            }
        }

        /// <summary>
        /// XmlArrayItem reads the identity children of the local wrapper element into the array.
        /// The item name must be identity for them to be picked up.
        /// </summary>
        [System.Xml.Serialization.XmlArrayItemAttribute("identity", IsNullable = false)]
        public dialoginfoDialogIdentity[] local
        {
            get
            {
                return this.localField;
            }
            set
            {
                this.localField = value;
            }
        }

        public dialoginfoDialogRemote remote
        {
            get
            {
                return this.remoteField;
            }
            set
            {
                this.remoteField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string id
        {
            get
            {
                return this.idField;
            }
            set
            {
                this.idField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string direction
        {
            get
            {
                return this.directionField;
            }
            set
            {
                this.directionField = value;
            }
        }
    }

    /// <summary>
    /// The display name comes from an attribute and the address from the element's own text.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [XmlType(AnonymousType = true, Namespace = "urn:ietf:params:xml:ns:dialog-info")]
    public class dialoginfoDialogIdentity
    {

        private string displayField;

        private string valueField;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string display
        {
            get
            {
                return this.displayField;
            }
            set
            {
                this.displayField = value;
            }
        }

        [System.Xml.Serialization.XmlTextAttribute()]
        public string Value
        {
            get
            {
                return this.valueField;
            }
            set
            {
                this.valueField = value;
            }
        }
    }

    /// <summary>
    /// Wrapper for the single identity child of the remote element.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [XmlType(AnonymousType = true, Namespace = "urn:ietf:params:xml:ns:dialog-info")]
    public class dialoginfoDialogRemote
    {

        private dialoginfoDialogRemoteIdentity identityField;

        public dialoginfoDialogRemoteIdentity identity
        {
            get
            {
                return this.identityField;
            }
            set
            {
                this.identityField = value;
            }
        }
    }

    /// <summary>
    /// Same shape as the local identity but a separate type, so a change to one does not carry over
    /// to the other.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [XmlType(AnonymousType = true, Namespace = "urn:ietf:params:xml:ns:dialog-info")]
    public class dialoginfoDialogRemoteIdentity
    {

        private string displayField;

        private string valueField;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string display
        {
            get
            {
                return this.displayField;
            }
            set
            {
                this.displayField = value;
            }
        }

        /// <summary>
        /// XmlText takes the element's text content as is, with no parsing of the address.
        /// </summary>
        [System.Xml.Serialization.XmlTextAttribute()]
        public string Value
        {
            get
            {
                return this.valueField;
            }
            set
            {
                this.valueField = value;
            }
        }
    }
}
