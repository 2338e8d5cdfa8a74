/*
 * Kinds of contact detail link: none, email, phone or mobile.
 */
namespace ZaltaNix.Models;

public enum ContactDetailLinkKind
{
    None,
    Email,
    Phone,
    Mobile,
}
