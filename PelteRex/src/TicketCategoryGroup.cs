/*
 * Serializable ticket category with id, department and description. GetAllCategory returns a new
 * empty list on every call and reads none of the fields.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class TicketCategoryGroup
{
    public int id;
    public string departement;
    public string description;

    public List<TicketCategoryGroup> GetAllCategory()
    {
        List<TicketCategoryGroup> ticketCategoryGroups = new List<TicketCategoryGroup>();

        return ticketCategoryGroups;
    }
}
