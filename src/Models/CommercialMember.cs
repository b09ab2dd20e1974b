/*
 * Holds one commercial member's listing: identity and ranking values, heading styling, a postal
 * address, discount and logo images, contact details and a description. HeadingLogoShow and
 * ImagesShow are flags that sit beside the image fields. ListDiscounts carries its discount
 * entries as Discounts objects and CategoryIDs a list of category ID strings. Neither list has an
 * initializer, so both stay null until assigned.
 */
using System.Collections.Generic;

namespace IxbeVan.Models
{
    public class CommercialMember 
    {
        public string CompanyName { get; set; }
        public int CMNumber { get; set; }
        public string MembershipLevel { get; set; }
        public string Priority { get; set; }

        public string HeadingText { get; set; }
        public string HeadingLogo { get; set; }
        public bool HeadingLogoShow { get; set; }
        public string HeadingBorder { get; set; }
        public string HeadingBackground { get; set; }

        public string Street1 { get; set; }
        public string Street2 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Zip { get; set; }
        public string Country { get; set; }

        public string DiscountMinMax { get; set; }
        public string DiscountImage { get; set; }
        public string LogoImage { get; set; }
        public bool ImagesShow { get; set; }

        public string RegularPhone { get; set; }
        public string TollFreePhone { get; set; }
        public string Email { get; set; }
        public string Website { get; set; }
        public string CompanyDescription { get; set; }
        public string DiscountUrl { get; set; }

        public List<Discounts> ListDiscounts { get; set; }
        public List<string> CategoryIDs { get; set; }
    }
}
