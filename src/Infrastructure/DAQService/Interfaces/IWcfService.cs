/*
 * WCF contract for reading and writing device, user and event records, plus a serial-number
 * source. GetToken takes a seed, which GetSeed returns, so GetSeed is called before it. Every data
 * operation then takes the resulting token as its first argument. Filters travel as Serialize.Linq
 * ExpressionNode values, because WCF cannot carry a LINQ Expression itself.
 */
#region references

using System.ServiceModel;
using Infrastructure.DaqService.Models;
using Serialize.Linq.Nodes;

#endregion

namespace Infrastructure.DaqService.Interfaces
{
    /// <summary>
    /// ServiceKnownType lets the data contract serializer send and receive these types where an
    /// operation's declared type doesn't name them directly.
    /// </summary>
    [ServiceContract(Namespace = "http://daq-vendor.example")]
    [ServiceKnownType(typeof(KeyPattern))]
    [ServiceKnownType(typeof(Event))]
    [ServiceKnownType(typeof(Device))]
    [ServiceKnownType(typeof(User))]
    [ServiceKnownType(typeof(DeviceEvent))]
    [ServiceKnownType(typeof(UserEvent))]
    public interface IWcfService
    {
        #region session

        [OperationContract]
        string GetSeed();

        [OperationContract]
        string GetToken(string seed, string hash);

        [OperationContract]
        long GetNewSerial();

        #endregion

        #region Device

        [OperationContract]
        Device[] DeviceAll(string token);

        /// <summary>
        /// FindBy returns a single Device, while FilterBy returns an array of matches for the same
        /// kind of serialized predicate.
        /// </summary>
        [OperationContract]
        Device DeviceFindBy(string token, ExpressionNode expression);

        [OperationContract]
        Device[] DeviceFilterBy(string token, ExpressionNode expression);

        [OperationContract]
        Device DeviceGetById(string token, int id);

        [OperationContract]
        void DeviceAdd(string token, Device entity);

        [OperationContract]
        void DeviceUpdate(string token, Device entity);

        [OperationContract]
        int DeviceCount(string token);

        #endregion

        #region User

        [OperationContract]
        User[] UserAll(string token);

        [OperationContract]
        User UserFindBy(string token, ExpressionNode expression);

        [OperationContract]
        User[] UserFilterBy(string token, ExpressionNode expression);

        [OperationContract]
        User UserGetById(string token, int id);

        [OperationContract]
        void UserAdd(string token, User entity);

        [OperationContract]
        void UserUpdate(string token, User entity);

        #endregion

        #region Event

        [OperationContract]
        Event[] EventAll(string token);

        [OperationContract]
        Event EventFindBy(string token, ExpressionNode expression);

        [OperationContract]
        Event[] EventFilterBy(string token, ExpressionNode expression);

        [OperationContract]
        Event EventGetById(string token, int id);

        [OperationContract]
        void EventAdd(string token, Event entity);

        [OperationContract]
        void EventUpdate(string token, Event entity);

        [OperationContract]
        Event[] EventGetEventsForDevice(string token, int id);

        /// <summary>
        /// EventCount and EventFilterByPaginate take the same filter form, so a caller can count
        /// the matches and then fetch them a page at a time through startIndex and numOfRecords.
        /// Both are unsigned, which rules out negative values.
        /// </summary>
        [OperationContract]
        uint EventCount(string token, ExpressionNode exp);

        [OperationContract]
        Event[] EventFilterByPaginate(string token, uint startIndex, uint numOfRecords, ExpressionNode exp);

        #endregion
    }
}
