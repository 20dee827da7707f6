/*
 * A user's amount of a main unit. UserId and MainUnitId are aliases of IdUser and IdMainUnit, and
 * assigning null to them keeps the stored value.
 */
using System;

[Serializable]
public class UserMainUnit
{
    public long Id;
    public int? IdUser;
    public int? IdMainUnit;
    public long? Amount;

    public int? UserId
    {
        get => IdUser;
        set
        {
            if (value != null) IdUser = value;
        }
    }

    public int? MainUnitId
    {
        get => IdMainUnit;
        set
        {
            if (value != null) IdMainUnit = value;
        }
    }
}
