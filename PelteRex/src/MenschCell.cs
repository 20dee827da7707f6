/*
 * A board cell that holds at most one nut. Seating a new nut kills the current one first, and Kill
 * kills the nut but keeps the reference.
 */
using UnityEngine;

public class MenschCell : MonoBehaviour
{
   public int index;
   public MenschNut MyNut;
   public RectTransform trans;

   public void SitPlayer(MenschNut NewPlayer) {
      if (MyNut != null) {
         MyNut.Die();
      }

      MyNut = NewPlayer;
   }

   public void Kill() {
      if (MyNut != null) {
         MyNut.Die();
      }
   }
}
