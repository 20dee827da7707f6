/*
 * Appends four Present entries, one for each chair from 0 to 3, each holding a User whose name
 * embeds the chair number; a second call appends four more, because the list is never cleared.
 */
using System.Collections.Generic;
using UnityEngine;

public class ShelemSelvoroManagerSimulation : MonoBehaviour
{
    public List<Present> presents = new List<Present>();
    public void CreatePresents()
    {
        for (byte chair = 0; chair < 4; chair++)
        {
            Present present =new Present{
                ChairNumber = chair,
                user = new User
                {
                    Name= $"بازیکن{chair}"
                }
            };
            presents.Add(present);
        }
    }
}
