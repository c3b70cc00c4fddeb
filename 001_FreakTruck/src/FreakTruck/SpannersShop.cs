/*
 * Spanner shop panel. PrepareSpannersShop fills each pack slot from GameManager's pack data and
 * then starts a looping check for the current special offer. That check creates, redraws or
 * destroys the offer slot to follow the offer. currentOffer is static, so every instance shares it
 * and it outlives this shop.
 */
using System.Collections;
using FreakTruck.Garage;
using Alnolix.Unity.Core;
using Alnolix.Utils;
using UnityEngine;

namespace FreakTruck
{
	public class SpannersShop : BaseObject
	{
		public RectTransform offerSlotCont;
		public System.Collections.Generic.List<SpannerPackSlot> spannerPackSlots;
		internal static GameManager.SpecialOffer currentOffer;
		public SpecialOfferSlot currentOfferSlot;

		IEnumerator checkDate;

		public void PrepareSpannersShop()
		{
			foreach (var packSlot in spannerPackSlots)
			{
				var packSet = GameManager.Current.GetSpannerPackFromID(packSlot.packId);
				packSlot.nameField.SetText(Variables.GetTextVar("main", packSet.packId));
				packSlot.amountField.SetText(packSet.spanners.ToString());
				// Example: with no localized price and a price of 0.99 the field shows "$0.99".
				packSlot.priceField.SetText(string.IsNullOrEmpty(packSet.localizedPrice) ? "$" + packSet.price : packSet.localizedPrice);
				// Packs marked disabled are hidden.
				packSlot.gameObject.SetActive(packSet.enabled);
			}
			StartCheckDate();
		}

		/// <summary>
		/// Any running check is stopped first, so only one loop updates the offer slot.
		/// </summary>
		internal void StartCheckDate()
		{
			if (checkDate != null)
				EndAction(checkDate);
			checkDate = BeginAction(CheckDate());
		}

		internal void EndCheckDate()
		{
			if (checkDate != null)
			{
				EndAction(checkDate);
				checkDate = null;
			}
		}

		System.Collections.IEnumerator CheckDate()
		{
			while (true)
			{
				if (currentOffer == null)
					currentOffer = GameManager.Current.FindCurrentSpecialOffer();

				if (currentOffer != null)
				{
					currentOffer.CheckAndUpdateOffer();
					if (!currentOffer.offerEnable)
					{
						currentOffer = null;
						if (currentOfferSlot != null)
						{
							Destroy(currentOfferSlot.gameObject);
							currentOfferSlot = null;
						}
					}
					else
					{
						if (currentOfferSlot == null)
						{
							// The slot prefab is loaded by the offer's serviceID; if none exists
							// the offer stays current but no slot is drawn.
							var offerSlotLink = Resources.Load<SpecialOfferSlot>("FreakTruck/SpecialOffers/" + currentOffer.serviceID);
							if (offerSlotLink != null)
							{
								currentOfferSlot = Instantiate(offerSlotLink, offerSlotCont);
								currentOfferSlot.SelfTransform.localScale = Vector3.one;
							}
						}

						if (currentOfferSlot != null)
							currentOfferSlot.DrawOffer(currentOffer);
					}
				}
				else if (currentOfferSlot != null)
				{
					Destroy(currentOfferSlot.gameObject);
					currentOfferSlot = null;
				}
				// The container follows only whether an offer exists, so it can be visible with no
				// slot in it.
				offerSlotCont.gameObject.SetActive(currentOffer != null);

				// Each pass ends here before the loop checks the offer again.
				yield return 5f;
			}
		}
	}
}
