/*
 * ResourceProxy adds read-only type information to ItemProxy; the parameterless form has an empty
 * id and the unknown-resource text as its name.
 */
using System;
using Brareza.Barcoder.Properties;
namespace Brareza.Barcoder
{
	public class ResourceProxy : ItemProxy
	{
		private readonly Guid m_typeId = Guid.Empty;
		private readonly string m_typeName = String.Empty;
		private readonly Guid m_baseTypeId = Guid.Empty;

		public ResourceProxy()
          : base(Guid.Empty, Resources.Scanning_Value_UnknownResourceName)
		{
		}

    public ResourceProxy(Guid id, string name, Guid typeId, string typeName, Guid baseTypeId)
      : base(id, name)
    {
      m_typeId = typeId;
      m_typeName = typeName;
      m_baseTypeId = baseTypeId;
    }

    /// <summary>
    /// Copies the id, display name and type fields from a loaded Resource.
    /// </summary>
    public ResourceProxy(Resource resource)
      : this(resource.Id, resource.Name.Value, resource.TypeId, resource.TypeName, resource.BaseTypeId)
    {
    }

		public Guid TypeId
		{
			get { return m_typeId; }
		}

		public string TypeName
		{
			get { return m_typeName; }
		}

		public Guid BaseTypeId
		{
			get { return m_baseTypeId; }
		}

		/// <summary>
		/// Depends only on Id, so an UnavailableResource with a real id still counts as known.
		/// </summary>
		public Boolean IsKnown { get { return Id != Guid.Empty; } }
	}

	/// <summary>
	/// Its name is the unavailable-resource text followed by the id in brackets, so the id stays
	/// visible.
	/// </summary>
	public class UnavailableResource: ResourceProxy
	{
		public UnavailableResource(Guid id)
			:base(id, String.Format("{0} [{1}]", Resources.Scanning_Value_ResourceUnavailable, id), Guid.Empty, String.Empty, Guid.Empty)
		{
			
		}

		public UnavailableResource(Guid id, Guid typeId, string typeName, Guid baseTypeId)
			:base(id, String.Format("{0} [{1}]", Resources.Scanning_Value_ResourceUnavailable, id), typeId, typeName, baseTypeId)
		{
			
		}
	}
}
