/*
 * Represents one delivery as a SQLite row that holds its header fields, owns two child tables of
 * items and photos with sorted views over them, and converts to and from the SyveTro web service
 * model. Most setters go through the inherited SetValue, while the signature byte array is
 * compared by content and raises its own change notice. After a row is read, OnLoaded rebuilds
 * both child tables from the shared Database collections. Save writes this row and then its
 * renumbered children under Database.SyncRoot. On sync, UpdateFromWebService or FromWebService
 * take the server's header values, and the Sync methods reconcile the children by ID.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using SyveTro;
using SyveTro.Enums;
using SQLite;

using lansavik.WorkshopAssistant.Helpers;

namespace lansavik.WorkshopAssistant.Database.Models
{
    [DebuggerDisplay("{Name}")]
	public class Delivery : Row, IComparable<Delivery>
	{
		/// <summary>
		/// Primary key, which the children copy into their DeliveryID. The full constructor sets a
		/// new Guid, FromWebService takes the server's value, and the parameterless constructor
		/// leaves it Guid.Empty until it is assigned.
		/// </summary>
		private				Guid		m_gID;
		private				string		m_strName;
		private				string		m_strDescription;
		private				DateTime?	m_dtDeliveryDate;
		private				int			m_intSourceFacilityID;
		private				LocationTypeEnum
									m_intDestLocationTypeID;
		/// <summary>
		/// Null when the full constructor receives no destination facility.
		/// </summary>
		private				int?		m_intDestFacilityID;
		private				int			m_intDestLocationID;
		private				int?		m_intEmployeeID;
		private				int			m_intProcessID;
		private				int?		m_intTrailerID;
		private				int?		m_intShippingAgentID;
		private				int?		m_intAddressID;
		private				int			m_intTimbers;
		private				string		m_strNotes;
		private				DateTime	m_dtCreatedUtc;
		private				DateTime?	m_dtUpdatedUtc;
		private				long?		m_lngRowVersion;
		/// <summary>
		/// Both constructors start from Preparation. Server data overwrites it in FromWebService
		/// and UpdateFromWebService.
		/// </summary>
		private				DeliveryStatusEnum
									m_dseStatusID					= DeliveryStatusEnum.Preparation;
		private				string		m_strSignatureMimeType;
		private				byte[]		m_abytSignatureBytes;
		private				string		m_strSignaturePerson;
		private				DateTime?	m_dtSignatureTimestampUtc;

		/// <summary>
		/// Neither constructor sets this flag, so it starts false. Both server paths set it to
		/// true.
		/// </summary>
		private				bool		m_blnUploaded;
		private				bool		m_blnDeleted;
		private				string		m_strError;

///////////////////////////////////////////////////////////////////////
//	Properties																		//

		[PrimaryKey]
		[NotNull]
		public Guid						ID
		{
			get
			{	return m_gID;		}
			// Unlike every other SetValue call in this class, the ID setter passes false as the
			// final argument.
			set
			{	SetValue(ref m_gID, value, nameof(ID), false);		}
		}

		[NotNull]
		public string					Name
		{
			get
			{	return m_strName;		}
			set
			{	SetValue(ref m_strName, value, nameof(Name), true);		}
		}

		[NotNull]
		public string					Description
		{
			get
			{	return m_strDescription;		}
			set
			{	SetValue(ref m_strDescription, value, nameof(Description), true);		}
		}

		public DateTime?				DeliveryDate
		{
			get
			{	return m_dtDeliveryDate;		}
			set
			{	SetValue(ref m_dtDeliveryDate, value, nameof(DeliveryDate), true);		}
		}

		[NotNull]
		public int						SourceFacilityID
		{
			get
			{	return m_intSourceFacilityID;		}
			set
			{	SetValue(ref m_intSourceFacilityID, value, nameof(SourceFacilityID), true);		}
		}

		[NotNull]
		public LocationTypeEnum
										DestLocationTypeID
		{
			get
			{	return m_intDestLocationTypeID;		}
			set
			{	SetValue(ref m_intDestLocationTypeID, value, nameof(DestLocationTypeID), true);		}
		}

		public int?						DestFacilityID
		{
			get
			{	return m_intDestFacilityID;		}
			set
			{	SetValue(ref m_intDestFacilityID, value, nameof(DestFacilityID), true);		}
		}

		[NotNull]
		public int						DestLocationID
		{
			get
			{	return m_intDestLocationID;		}
			set
			{	SetValue(ref m_intDestLocationID, value, nameof(DestLocationID), true);		}
		}

		public int?						EmployeeID
		{
			get
			{	return m_intEmployeeID;		}
			set
			{	SetValue(ref m_intEmployeeID, value, nameof(EmployeeID), true);		}
		}

		[NotNull]
		public int						ProcessID
		{
			get
			{	return m_intProcessID;		}
			set
			{	SetValue(ref m_intProcessID, value, nameof(ProcessID), true);		}
		}

		public int?						TrailerID
		{
			get
			{	return m_intTrailerID;		}
			set
			{	SetValue(ref m_intTrailerID, value, nameof(TrailerID), true);		}
		}

		public int?						ShippingAgentID
		{
			get
			{	return m_intShippingAgentID;		}
			set
			{	SetValue(ref m_intShippingAgentID, value, nameof(ShippingAgentID), true);		}
		}

		public int?						AddressID
		{
			get
			{	return m_intAddressID;		}
			set
			{	SetValue(ref m_intAddressID, value, nameof(AddressID), true);		}
		}
		
		[NotNull]
		public int						Timbers
		{
			get
			{	return m_intTimbers;		}
			set
			{	SetValue(ref m_intTimbers, value, nameof(Timbers), true);		}
		}

		public string					Notes
		{
			// Never returns null, and the setter stores an empty string in place of null, so
			// callers can rely on a non-null string.
			get
			{	return m_strNotes ?? string.Empty;		}
			set
			{	SetValue(ref m_strNotes, value ?? string.Empty, nameof(Notes), true);		}
		}

		[NotNull]
		public DateTime					CreatedUtc
		{
			get
			{	return m_dtCreatedUtc;		}
			set
			{	SetValue(ref m_dtCreatedUtc, value, nameof(CreatedUtc), true);		}
		}

		public DateTime?				UpdatedUtc
		{
			get
			{	return m_dtUpdatedUtc;		}
			set
			{	SetValue(ref m_dtUpdatedUtc, value, nameof(UpdatedUtc), true);		}
		}

		public long?					RowVersion
		{
			get
			{	return m_lngRowVersion;		}
			set
			{	SetValue(ref m_lngRowVersion, value, nameof(RowVersion), true);		}
		}

		[NotNull]
		public DeliveryStatusEnum
										StatusID
		{
			get
			{	return m_dseStatusID;		}
			set
			{	SetValue(ref m_dseStatusID, value, nameof(StatusID), true);		}
		}

		public string					SignatureMimeType
		{
			get
			{	return m_strSignatureMimeType;		}
			set
			{	SetValue(ref m_strSignatureMimeType, value, nameof(SignatureMimeType), true);		}
		}

		public byte[]					SignatureBytes
		{
			get
			{	return m_abytSignatureBytes;		}
			// The array is compared by content rather than by reference, so assigning a new array
			// with the same bytes causes no dirty flag and no notice. For example, with {1,2}
			// stored, assigning a fresh {1,2} leaves the old array in place. Null to null also
			// does nothing.
			set
			{
				// A value is being set where none was stored.
				if ((m_abytSignatureBytes == null) && (value != null))
				{
					m_abytSignatureBytes = value;
					IsDirty = true;
					NotifyPropertyChanged(nameof(SignatureBytes));
					return;
				}

				// The stored signature is being cleared.
				if ((m_abytSignatureBytes != null) && (value == null))
				{
					m_abytSignatureBytes = null;
					IsDirty = true;
					NotifyPropertyChanged(nameof(SignatureBytes));
					return;
				}

				// SequenceEqual walks both arrays element by element. The old array is replaced
				// only when a length or byte differs.
				if ((m_abytSignatureBytes != null) && (value != null) && (!System.Linq.Enumerable.SequenceEqual(m_abytSignatureBytes, value)))
				{
					m_abytSignatureBytes = value;
					IsDirty = true;
					NotifyPropertyChanged(nameof(SignatureBytes));
				}
			}
		}

		public string					SignaturePerson
		{
			get
			{	return m_strSignaturePerson;		}
			set
			{	SetValue(ref m_strSignaturePerson, value, nameof(SignaturePerson), true);		}
		}

		public DateTime?				SignatureTimestampUtc
		{
			get
			{	return m_dtSignatureTimestampUtc;		}
			set
			{	SetValue(ref m_dtSignatureTimestampUtc, value, nameof(SignatureTimestampUtc), true);		}
		}
	
		[NotNull]
		public bool						Uploaded
		{
			get
			{	return m_blnUploaded;		}
			set
			{	SetValue(ref m_blnUploaded, value, nameof(Uploaded), true);		}
		}

		[NotNull]
		public bool						Deleted
		{
			get
			{	return m_blnDeleted;		}
			set
			{	SetValue(ref m_blnDeleted, value, nameof(Deleted), true);		}
		}

		public string					Error
		{
			get
			{	return m_strError;		}
			set
			{	SetValue(ref m_strError, value, nameof(Error), true);		}
		}

		/// <summary>
		/// Backing table for the items. Its setter moves the total-change handlers from the old
		/// table to the new one.
		/// </summary>
		private		Table<DeliveryItem>	m_tDeliveryItems;
		public Table<DeliveryItem>		DeliveryItems
		{
			get
			{	return m_tDeliveryItems;		}
			private set
			{
				// Unhooks the old table, which OnLoaded replaces, so that its later changes no
				// longer raise total notices on this row.
				if (m_tDeliveryItems != null)
				{
					m_tDeliveryItems.CollectionChanged			-= DeliveryItems_CollectionChanged;
					m_tDeliveryItems.RowPropertyChanged			-= DeliveryItems_RowPropertyChanged;
				}

				m_tDeliveryItems								= value;

				if (m_tDeliveryItems != null)
				{
					m_tDeliveryItems.CollectionChanged			+= DeliveryItems_CollectionChanged;
					m_tDeliveryItems.RowPropertyChanged			+= DeliveryItems_RowPropertyChanged;
				}
			}
		}

		/// <summary>
		/// Sorted view built over the items table. It is recreated each time the table is replaced
		/// so that it wraps the current instance.
		/// </summary>
		public ObservableCollectionSorted<DeliveryItem>
										DeliveryItemsView
		{	get;
			private set;
		}

		/// <summary>
		/// Ignored as a column because it is computed on read. Null quantities count as 0, so
		/// quantities 2, null and 3.5 give 5.5. Its change notices come from the two item handlers
		/// below.
		/// </summary>
		[Ignore]
		public double					DeliveryItemsQuantityTotal
		{
			get
			{	return DeliveryItems.Sum(li => li.Quantity ?? 0);		}
		}

		[Ignore]
		public double					DeliveryItemsWeightTotal
		{
			// Sums weights the same way, with null treated as 0.
			get
			{	return DeliveryItems.Sum(li => li.Weight ?? 0);		}
		}

		/// <summary>
		/// Unlike the items table, no handlers are attached to this table, because no totals depend
		/// on the photos.
		/// </summary>
		public Table<DeliveryPhoto>		DeliveryPhotos
		{	get;
			private set;
		}

		public ObservableCollectionSorted<DeliveryPhoto>
										DeliveryPhotosView
		{	get;
			private set;
		}

		///////////////////////////////////////////////////////////////////////
		//	Construction																	//

		public Delivery()
		{
			// FromWebService uses this constructor. It creates empty tables and views so the
			// collections are never null before OnLoaded or a sync fills them.
			DeliveryItems												= new Table<DeliveryItem>();
			DeliveryItemsView											= new ObservableCollectionSorted<DeliveryItem>(DeliveryItems);
			DeliveryPhotos												= new Table<DeliveryPhoto>();
			DeliveryPhotosView											= new ObservableCollectionSorted<DeliveryPhoto>(DeliveryPhotos);
		}

		private void DeliveryItems_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			// Any add, remove or reset can change both sums, so both totals are announced.
			NotifyPropertyChanged(nameof(DeliveryItemsQuantityTotal));
			NotifyPropertyChanged(nameof(DeliveryItemsWeightTotal));
		}

		private void DeliveryItems_RowPropertyChanged(object sender, RowPropertyChangedEventArgs<DeliveryItem> e)
		{
			// Only edits to Quantity or Weight on an existing item affect a total. Changes to
			// other item properties are ignored.
			if (e.PropertyName == nameof(DeliveryItem.Quantity))
			{
				NotifyPropertyChanged(nameof(DeliveryItemsQuantityTotal));
			}

			if (e.PropertyName == nameof(DeliveryItem.Weight))
			{
				NotifyPropertyChanged(nameof(DeliveryItemsWeightTotal));
			}
		}

		public Delivery(string strName, string strDescription, DateTime dtDeliveryDate, Facility fSourceFacility, LocationTypeEnum lteDestLocationType, Facility fDestFacility, ItemLocation ilDestLocation, Employee eEmployee, Process pProcess, Trailer tTrailer, ShippingAgent saShippingAgent, Address aAddress, int intTimbers, string strNotes)
		{
			// Fields are assigned directly rather than through the setters, so construction raises
			// no change notices. fSourceFacility, ilDestLocation and pProcess are dereferenced
			// without a null check and must be supplied. The other references are optional and
			// yield null IDs.
			m_gID														= Guid.NewGuid();
			m_strName													= strName;
			m_strDescription											= strDescription;
			m_dtDeliveryDate											= dtDeliveryDate;
			m_intSourceFacilityID										= fSourceFacility.ID;
			m_intDestLocationTypeID										= lteDestLocationType;
			m_intDestFacilityID											= fDestFacility?.ID;
			m_intDestLocationID											= ilDestLocation.ID;
			m_intEmployeeID												= eEmployee?.ID;
			m_intProcessID												= pProcess.ID;
			m_intTrailerID												= tTrailer?.ID;
			m_intShippingAgentID										= saShippingAgent?.ID;
			m_intAddressID												= aAddress?.ID;
			m_intTimbers												= intTimbers;
			m_strNotes													= strNotes;
			// Creation time is taken in UTC at construction, not at the first save.
			m_dtCreatedUtc												= DateTime.UtcNow;

			DeliveryItems												= new Table<DeliveryItem>();
			DeliveryItemsView											= new ObservableCollectionSorted<DeliveryItem>(DeliveryItems);
			DeliveryPhotos												= new Table<DeliveryPhoto>();
			DeliveryPhotosView											= new ObservableCollectionSorted<DeliveryPhoto>(DeliveryPhotos);
		}

		public int						NextItemSortOrder()
		{
			// Starts from 0 and returns the largest SortOrder plus 1. An empty table gives 1, and
			// orders 1, 4 and 2 give 5. Orders at or below 0 never raise the result.
			int				intResult									= 0;

			foreach (var diItem in DeliveryItems)
			{
				if (diItem.SortOrder > intResult)
				{
					intResult											= diItem.SortOrder;
				}
			}

			return intResult + 1;
		}

		public int						NextPhotoSortOrder()
		{
			// Same rule as NextItemSortOrder, applied to the photos.
			int				intResult									= 0;

			foreach (var diPhoto in DeliveryPhotos)
			{
				if (diPhoto.SortOrder > intResult)
				{
					intResult											= diPhoto.SortOrder;
				}
			}

			return intResult + 1;
		}

		public override void OnLoaded()
		{
			// Fresh tables are built and filled before being swapped in, so the properties only
			// ever hold a complete set.
			Table<DeliveryItem>			tDeliveryItems									= new Table<DeliveryItem>();
			Table<DeliveryPhoto>		tDeliveryPhotos									= new Table<DeliveryPhoto>();

			// Picks this delivery's rows out of the shared Database collection by DeliveryID and
			// orders them by SortOrder, so the table starts in saved order.
			foreach (var diItem in Database.DeliveryItems.Cast<DeliveryItem>().Where(diItem => diItem.DeliveryID == m_gID).OrderBy(diItem => diItem.SortOrder))
			{
				// Marks each loaded child as unchanged before it joins the table, so freshly read
				// rows do not look edited.
				diItem.AcceptChanges();
				tDeliveryItems.Add(diItem);
			}

			foreach (var dpPhoto in Database.DeliveryPhotos.Cast<DeliveryPhoto>().Where(dpPhoto => dpPhoto.DeliveryID == m_gID).OrderBy(dpPhoto => dpPhoto.SortOrder))
			{
				dpPhoto.AcceptChanges();
				tDeliveryPhotos.Add(dpPhoto);
			}

			// Assigning through the property setter moves the item handlers onto the new table.
			// The view is then rebuilt to wrap it.
			DeliveryItems												= tDeliveryItems;
			DeliveryItemsView											= new ObservableCollectionSorted<DeliveryItem>(DeliveryItems);

			DeliveryPhotos												= tDeliveryPhotos;
			DeliveryPhotosView											= new ObservableCollectionSorted<DeliveryPhoto>(DeliveryPhotos);
		}

		///////////////////////////////////////////////////////////////////////
		//	Database interface																//

		public void Save()
		{
			// The row and its children are written inside one lock on the shared SyncRoot, so
			// other code that takes the same lock sees them saved together.
			lock (Database.SyncRoot)
			{
				Database.Save(this);
				SaveChildren(GetType());
			}

			// Runs after the lock is released and clears the change state only once both writes
			// have returned.
			AcceptChanges();
		}

		public override void SaveChildren(Type tMyType)
		{
			// Renumbers the children 1 to n in their current table order before the base class
			// saves them, closing any gaps. For example, orders 2, 5 and 9 become 1, 2 and 3.
			int					intSortOrder							= 0;

			foreach (var diItem in DeliveryItems)
			{
				// Stamps this delivery's ID so that newly added children are linked to it when
				// saved.
				diItem.DeliveryID										= m_gID;
				diItem.SortOrder										= ++intSortOrder;
			}

			intSortOrder												= 0;

			foreach (var dpPhoto in DeliveryPhotos)
			{
				dpPhoto.DeliveryID										= m_gID;
				dpPhoto.SortOrder										= ++intSortOrder;
			}

			base.SaveChildren(tMyType);
		}

		public bool						AllItemsUploaded()
		{
			// Enumerable.All returns true for an empty table, so a delivery with no items counts
			// as fully uploaded.
			return DeliveryItems.All(i => i.Uploaded);
		}

		public bool						AllPhotosUploaded()
		{
			return DeliveryPhotos.All(p => p.Uploaded);
		}

///////////////////////////////////////////////////////////////////////
//	Syncing																										//

		public SyveTro.Models.Delivery
										ToWebService()
		{
			// Copies every header field except the local Uploaded, Deleted and Error flags. Null
			// notes are sent as an empty string.
			return new SyveTro.Models.Delivery()
			{
				ID														= m_gID,
				Name													= m_strName,
				Description												= m_strDescription,
				DeliveryDate											= m_dtDeliveryDate,
				SourceFacilityID										= m_intSourceFacilityID,
				DestLocationTypeID										= m_intDestLocationTypeID,
				DestFacilityID											= m_intDestFacilityID,
				DestLocationID											= m_intDestLocationID,
				EmployeeID												= m_intEmployeeID,
				ProcessID												= m_intProcessID,
				TrailerID												= m_intTrailerID,
				ShippingAgentID											= m_intShippingAgentID,
				AddressID												= m_intAddressID,
				Timbers													= m_intTimbers,
				Notes													= m_strNotes ?? string.Empty,
				CreatedUtc												= m_dtCreatedUtc,
				UpdatedUtc												= m_dtUpdatedUtc,
				RowVersion												= m_lngRowVersion,
				StatusID												= m_dseStatusID,
				SignatureMimeType										= m_strSignatureMimeType,
				SignatureBytes											= m_abytSignatureBytes,
				SignaturePerson											= m_strSignaturePerson,
				SignatureTimestampUtc									= m_dtSignatureTimestampUtc
			};
		}

		public void						UpdateFromWebService(SyveTro.Models.Delivery wdDelivery)
		{
			// Assigns through the setters, so only values that differ are changed and announced.
			// The ID is not copied, so the caller must already have matched this row to wdDelivery
			// by ID.
			Name														= wdDelivery.Name;
			Description													= wdDelivery.Description;
			DeliveryDate												= wdDelivery.DeliveryDate;
			SourceFacilityID											= wdDelivery.SourceFacilityID;
			DestLocationTypeID											= wdDelivery.DestLocationTypeID;
			DestFacilityID												= wdDelivery.DestFacilityID;
			DestLocationID												= wdDelivery.DestLocationID;
			EmployeeID													= wdDelivery.EmployeeID;
			ProcessID													= wdDelivery.ProcessID;
			TrailerID													= wdDelivery.TrailerID;
			ShippingAgentID												= wdDelivery.ShippingAgentID;
			AddressID													= wdDelivery.AddressID;
			Timbers														= wdDelivery.Timbers;
			Notes														= wdDelivery.Notes ?? string.Empty;
			CreatedUtc													= wdDelivery.CreatedUtc;
			UpdatedUtc													= wdDelivery.UpdatedUtc;
			RowVersion													= wdDelivery.RowVersion;
			StatusID													= wdDelivery.StatusID;
			SignatureMimeType											= wdDelivery.SignatureMimeType;
			SignatureBytes												= wdDelivery.SignatureBytes;
			SignaturePerson												= wdDelivery.SignaturePerson;
			SignatureTimestampUtc										= wdDelivery.SignatureTimestampUtc;

			// Leaves the row marked as matching the server. Error is not touched.
			Deleted														= false;
			Uploaded													= true;
		}

		public void						SyncItemsFromWebService(List<SyveTro.Models.DeliveryItem> lstSource)
		{
			// Reconciles the local items with the server list by ID: matching items are updated,
			// local items missing from the server are dropped, and server items missing locally
			// are added. For example, with local A, B and C and server A and D, A is updated, B
			// and C are removed if Resolved, and D is appended.
			Dictionary<Guid, DeliveryItem>
									dictLocal							= new Dictionary<Guid, DeliveryItem>();
			Dictionary<Guid, SyveTro.Models.DeliveryItem>
									dictSource							= new Dictionary<Guid, SyveTro.Models.DeliveryItem>();
			List<DeliveryItem>		lstToDelete							= new List<DeliveryItem>();

			foreach (var wdItem in lstSource)
			{
				// Dictionary.Add throws ArgumentException if lstSource holds the same ID twice.
				dictSource.Add(wdItem.ID, wdItem);
			}

			foreach (var diItem in DeliveryItems)
			{
				if (dictSource.ContainsKey(diItem.ID))
				{
					diItem.UpdateFromWebService(dictSource[diItem.ID]);
				}
				else
				{
					// Removals are collected first and applied in a second pass, because the table
					// cannot be changed while it is being enumerated.
					lstToDelete.Add(diItem);
				}
			}

			foreach (var diItem in lstToDelete)
			{
				// Only items whose Resolved is true are removed. Other items that are missing from
				// the server stay in the table.
				if (diItem.Resolved)		DeliveryItems.Remove(diItem);
			}

			foreach (var diItem in DeliveryItems)
			{
				// Built after the removals, so it reflects the items that remain. Duplicate local
				// IDs would throw here.
				dictLocal.Add(diItem.ID, diItem);
			}

			foreach (var wdItem in lstSource)
			{
				if (!dictLocal.ContainsKey(wdItem.ID))
				{
					// New items are created with this delivery's ID and appended at the end of the
					// table.
					DeliveryItems.Add(DeliveryItem.FromWebService(m_gID, wdItem));
				}
			}
		}

		public void						SyncPhotosFromWebService(List<SyveTro.Models.DeliveryPhoto> lstSource)
		{
			// Follows the same steps as SyncItemsFromWebService, except that missing photos are
			// removed without any Resolved check.
			Dictionary<Guid, DeliveryPhoto>
									dictLocal							= new Dictionary<Guid, DeliveryPhoto>();
			Dictionary<Guid, SyveTro.Models.DeliveryPhoto>
									dictSource							= new Dictionary<Guid, SyveTro.Models.DeliveryPhoto>();
			List<DeliveryPhoto>		lstToDelete							= new List<DeliveryPhoto>();

			foreach (var wdPhoto in lstSource)
			{
				dictSource.Add(wdPhoto.ID, wdPhoto);
			}

			foreach (var dpPhoto in DeliveryPhotos)
			{
				if (dictSource.ContainsKey(dpPhoto.ID))
				{
					dpPhoto.UpdateFromWebService(dictSource[dpPhoto.ID]);
				}
				else
				{
					lstToDelete.Add(dpPhoto);
				}
			}

			foreach (var dpPhoto in lstToDelete)
			{
				DeliveryPhotos.Remove(dpPhoto);
			}

			foreach (var dpPhoto in DeliveryPhotos)
			{
				dictLocal.Add(dpPhoto.ID, dpPhoto);
			}

			foreach (var wdPhoto in lstSource)
			{
				if (!dictLocal.ContainsKey(wdPhoto.ID))
				{
					DeliveryPhotos.Add(DeliveryPhoto.FromWebService(m_gID, wdPhoto));
				}
			}
		}

		public void						MarkChildrenUploaded()
		{
			// Each child is flagged and saved one at a time with its own Save call, not inside the
			// lock that Delivery.Save takes.
			foreach (var diItem in DeliveryItems)
			{
				diItem.Uploaded											= true;
				diItem.Save();
			}

			foreach (var dpPhoto in DeliveryPhotos)
			{
				dpPhoto.Uploaded										= true;
				dpPhoto.Save();
			}
		}

		public static Delivery			FromWebService(SyveTro.Models.Delivery wdDelivery)
		{
			// The object initializer writes the private fields directly, bypassing SetValue, so no
			// change notices are raised. The child tables stay empty from the parameterless
			// constructor until OnLoaded or a sync fills them.
			return new Delivery()
			{
				m_gID													= wdDelivery.ID,
				m_strName												= wdDelivery.Name,
				m_strDescription										= wdDelivery.Description,
				m_dtDeliveryDate										= wdDelivery.DeliveryDate,
				m_intSourceFacilityID									= wdDelivery.SourceFacilityID,
				m_intDestLocationTypeID									= wdDelivery.DestLocationTypeID,
				m_intDestFacilityID										= wdDelivery.DestFacilityID,
				m_intDestLocationID										= wdDelivery.DestLocationID,
				m_intEmployeeID											= wdDelivery.EmployeeID,
				m_intProcessID											= wdDelivery.ProcessID,
				m_intTrailerID											= wdDelivery.TrailerID,
				m_intShippingAgentID									= wdDelivery.ShippingAgentID,
				m_intAddressID											= wdDelivery.AddressID,
				m_intTimbers											= wdDelivery.Timbers,
				m_strNotes												= wdDelivery.Notes ?? string.Empty,
				m_dtCreatedUtc											= wdDelivery.CreatedUtc,
				m_dtUpdatedUtc											= wdDelivery.UpdatedUtc,
				m_lngRowVersion											= wdDelivery.RowVersion,
				m_dseStatusID											= wdDelivery.StatusID,
				m_strSignatureMimeType									= wdDelivery.SignatureMimeType,
				m_abytSignatureBytes									= wdDelivery.SignatureBytes,
				m_strSignaturePerson									= wdDelivery.SignaturePerson,
				m_dtSignatureTimestampUtc								= wdDelivery.SignatureTimestampUtc,

				m_blnDeleted											= false,
				m_blnUploaded											= true
			};
		}

		///////////////////////////////////////////////////////////////////////
		//	IComparable implementation														//

		public int						CompareTo(Delivery other)
		{
			// Orders deliveries by Name using string.CompareTo, which is a culture-sensitive
			// comparison.
			return Name.CompareTo(other.Name);
		}
	}
}
