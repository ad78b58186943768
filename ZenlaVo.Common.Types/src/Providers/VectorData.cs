/*
 * Immutable result of a vector request: caller user data with the returned geometries, plus
 * optional callback details about the request's outcome and any error.
 */
#region Using Directives

using System.Collections.Generic;
using ZenlaVo.Common.Types.Geometry;

#endregion

namespace ZenlaVo.Common.Types.Providers
{
    public class VectorData
    {
        #region Constructors

        /// <summary>
        /// CallbackInfo stays null with this constructor.
        /// </summary>
        public VectorData(object userData, IList<IGeometryEntity> geometries)
        {
            UserData = userData;
            Geometries = geometries;
        }

      public VectorData(object userData, IList<IGeometryEntity> geometries, CallbackInformation callbackInfo)
      {
        UserData = userData;
        Geometries = geometries;
        CallbackInfo = callbackInfo;
      }

        #endregion

        #region Properties

        public object UserData { get; private set; }

      public CallbackInformation CallbackInfo { get; private set; }

        public IList<IGeometryEntity> Geometries { get; private set; }

        #endregion
    }

  /// <summary>
  /// Outcome details for a request: an optional id, a message and an error flag.
  /// </summary>
  public class CallbackInformation
  {
    /// <summary>
    /// Nullable, so a request may have no id; DefaultValue marks null as this property's default
    /// value.
    /// </summary>
    [System.ComponentModel.DefaultValue(null)]
    public long? RequetId { get; set; }

    public string Message { get; set; }

    public bool Error { get; set; }
  }
}
