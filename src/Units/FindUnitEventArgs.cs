using System;

namespace SELVEREN.Common.Units
{
   /// <summary>
   /// Provides data for the FindUnit event of the Unit.
   /// </summary>
   public class FindUnitEventArgs : EventArgs
   {
      private readonly string _unitName;

      public FindUnitEventArgs(string unitName)
      {
         // Stored as given; a null name is not rejected.
         _unitName = unitName;
      }

      /// <summary>
      /// The unit that found by the event handler.
      /// The value of Unit have to be set by the event handler.
      /// </summary>
      public Unit Unit { get; set; }

      /// <summary>
      /// The unit name that should be found.
      /// </summary>
      public string UnitName
      {
         get
         {
            return _unitName;
         }
      }
   }
}
