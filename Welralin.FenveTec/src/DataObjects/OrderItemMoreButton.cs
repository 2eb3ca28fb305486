/*
 * Order item subclass built with the parameterless base constructor, so it holds no order.
 */
namespace Welralin.FenveTec.DataObjects
   {
   public class OrderItemMoreButton : OrderItem
      {
      #region init

      public OrderItemMoreButton()
         {
         }
       


      #endregion






      }
   }
