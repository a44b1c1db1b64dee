/*
 * Each public method wraps one records-management server function and runs the same fixed sequence
 * on the single stored LLConnect. Inputs are marshalled under fixed names. Outputs are read back
 * by name into LLValue objects that the caller supplies, through setValue. The integer from
 * getStatus is returned without being checked. The class keeps no state beyond the connection, so
 * every method needs that connection to be usable, and each call sequence must finish before
 * another starts on it.
 */
using com.opentext.api;

namespace LAPI
{
  /// <summary>
  /// A thin wrapper over the records-management server functions. Each method sends one call on the
  /// shared fConnect and returns fConnect.getStatus() as the result.
  /// </summary>
  public class RecMan
  {
    /// <summary>
    /// Every method drives this one object through initCall, marshall, execute and unMarshall with
    /// no locking. Two calls that interleave on the same instance, or on another wrapper sharing
    /// the same connection, would mix their arguments and replies.
    /// </summary>
    protected internal LLConnect fConnect;
    /// <summary>
    /// ObjectType codes passed to CreateRMObject, DeleteRMObject and UpdateRMObject. The numbers go
    /// to the server unchanged, so they must not be renumbered.
    /// </summary>
    public const int RM_HOLD = 1;
    /// <summary>
    /// For example, passing RM_RSI to CreateRMObject sends ObjectType 2.
    /// </summary>
    public const int RM_RSI = 2;
    public const int RM_ACCESSION = 3;
    public const int RM_CROSSREFERENCE = 4;
    public const int RM_ESSENTIAL = 5;
    public const int RM_FINALDISPOSITION = 6;
    public const int RM_HOLDTYPE = 7;
    public const int RM_JURISDICTION = 8;
    public const int RM_RSIRETENTION = 9;
    public const int RM_RSISTAGE = 10;
    public const int RM_RSIRULE = 11;
    public const int RM_RSISTATUS = 12;
    public const int RM_STATUS = 13;
    public const int RM_STORAGEMEDIUM = 14;

    /// <summary>
    /// Action codes, numbered separately from the object types above. They are not referenced
    /// anywhere in this class.
    /// </summary>
    public const int RM_ACTION_HOLDUPDATE = 1;
    /// <summary>
    /// These reuse the values 1 to 3, which also belong to RM_HOLD, RM_RSI and RM_ACCESSION. A bare
    /// int therefore can't tell an action code from an object type.
    /// </summary>
    public const int RM_ACTION_HOLDSUSPEND = 2;
    public const int RM_ACTION_HOLDREACTIVATE = 3;


    /// <summary>
    /// The connection is stored but neither opened nor checked, so it has to be ready before any
    /// call is made.
    /// </summary>
    public RecMan(LLConnect connect)
    {
      // A null connection is accepted here. The failure only shows up later, as a
      // NullReferenceException at the first method's initCall.
      this.fConnect = connect;
    }


    /// <summary>
    /// Only the status comes back, because no named result is unMarshalled. A caller that needs the
    /// new object's details has to fetch them with a separate call.
    /// </summary>
    public int CreateRMObject(int ObjectType, LLValue AdditionalInfo)
    {
      // Every call follows the same order: initCall names the server function, the bare marshall()
      // opens the argument list, named arguments follow, then execute, then unMarshall. Reordering
      // these steps sends a malformed request.
      fConnect.initCall("CreateRMObject");
      fConnect.marshall();
      fConnect.marshall("ObjectType", ObjectType);
      fConnect.marshall("AdditionalInfo", AdditionalInfo);
      fConnect.execute(fConnect);
      fConnect.unMarshall();
      // None of these methods checks the status. A non-zero value is handed to the caller
      // unchanged, so the caller must test it.
      return fConnect.getStatus();
    }


    /// <summary>
    /// Has the same argument shape as CreateRMObject and UpdateRMObject. Only the server function
    /// name differs.
    /// </summary>
    public int DeleteRMObject(int ObjectType, LLValue AdditionalInfo)
    {
      fConnect.initCall("DeleteRMObject");
      fConnect.marshall();
      fConnect.marshall("ObjectType", ObjectType);
      fConnect.marshall("AdditionalInfo", AdditionalInfo);
      fConnect.execute(fConnect);
      fConnect.unMarshall();
      return fConnect.getStatus();
    }


    /// <summary>
    /// Acts on one node. RMBatchApplyHold sends a whole list in one round trip instead.
    /// </summary>
    public int RMApplyHold(int NodeID, int HoldID)
    {
      fConnect.initCall("RMApplyHold");
      fConnect.marshall();
      fConnect.marshall("NodeID", NodeID);
      fConnect.marshall("HoldID", HoldID);
      fConnect.execute(fConnect);
      fConnect.unMarshall();
      return fConnect.getStatus();
    }


    /// <summary>
    /// The batch is one server call with one status for the whole list. No per-node result is read
    /// back, so a partial failure can't be told apart from the returned int alone.
    /// </summary>
    public int RMBatchApplyHold(LLValue NodeIDList, int HoldID)
    {
      fConnect.initCall("RMBatchApplyHold");
      fConnect.marshall();
      fConnect.marshall("NodeIDList", NodeIDList);
      fConnect.marshall("HoldID", HoldID);
      fConnect.execute(fConnect);
      fConnect.unMarshall();
      return fConnect.getStatus();
    }


    /// <summary>
    /// The batch form of RMClassify. AdditionalInfo is sent once and goes with the whole list.
    /// </summary>
    public int RMBatchClassify(LLValue NodeIDList, int ClassID, LLValue AdditionalInfo)
    {
      fConnect.initCall("RMBatchClassify");
      fConnect.marshall();
      fConnect.marshall("NodeIDList", NodeIDList);
      fConnect.marshall("ClassID", ClassID);
      fConnect.marshall("AdditionalInfo", AdditionalInfo);
      fConnect.execute(fConnect);
      fConnect.unMarshall();
      return fConnect.getStatus();
    }


    /// <summary>
    /// Sends only the list. It is undone by RMBatchRemoveOfficial, which takes the same single
    /// argument.
    /// </summary>
    public int RMBatchMarkOfficial(LLValue NodeIDList)
    {
      fConnect.initCall("RMBatchMarkOfficial");
      fConnect.marshall();
      fConnect.marshall("NodeIDList", NodeIDList);
      fConnect.execute(fConnect);
      fConnect.unMarshall();
      return fConnect.getStatus();
    }


    /// <summary>
    /// The reverse of RMBatchApplyHold, with the same two arguments.
    /// </summary>
    public int RMBatchRemoveHold(LLValue NodeIDList, int HoldID)
    {
      fConnect.initCall("RMBatchRemoveHold");
      fConnect.marshall();
      fConnect.marshall("NodeIDList", NodeIDList);
      fConnect.marshall("HoldID", HoldID);
      fConnect.execute(fConnect);
      fConnect.unMarshall();
      return fConnect.getStatus();
    }


    public int RMBatchRemoveOfficial(LLValue NodeIDList)
    {
      fConnect.initCall("RMBatchRemoveOfficial");
      fConnect.marshall();
      fConnect.marshall("NodeIDList", NodeIDList);
      fConnect.execute(fConnect);
      fConnect.unMarshall();
      return fConnect.getStatus();
    }


    /// <summary>
    /// The batch form of RMUpdateDetails. One RecDetailsInfo value is sent for every node in the
    /// list.
    /// </summary>
    public int RMBatchUpdate(LLValue NodeIDList, LLValue RecDetailsInfo)
    {
      fConnect.initCall("RMBatchUpdate");
      fConnect.marshall();
      fConnect.marshall("NodeIDList", NodeIDList);
      fConnect.marshall("RecDetailsInfo", RecDetailsInfo);
      fConnect.execute(fConnect);
      fConnect.unMarshall();
      return fConnect.getStatus();
    }


    /// <summary>
    /// No input arguments are marshalled. ClassFavorites is output only and must be non-null,
    /// because setValue is called on it after execute.
    /// </summary>
    public int RMClassificationFavorites(LLValue ClassFavorites)
    {
      fConnect.initCall("RMClassificationFavorites");
      fConnect.marshall();
      fConnect.execute(fConnect);
      // Named results have to be read after execute and before the bare unMarshall, because they
      // come from the reply to this call.
      ClassFavorites.setValue(fConnect.unMarshall("ClassFavorites"));
      fConnect.unMarshall();
      return fConnect.getStatus();
    }


    /// <summary>
    /// GroupPickList is sent as an int, and the result lands in ClassPickList.
    /// </summary>
    public int RMClassificationPickList(int GroupPickList, LLValue ClassPickList)
    {
      fConnect.initCall("RMClassificationPickList");
      fConnect.marshall();
      fConnect.marshall("GroupPickList", GroupPickList);
      fConnect.execute(fConnect);
      ClassPickList.setValue(fConnect.unMarshall("ClassPickList"));
      fConnect.unMarshall();
      return fConnect.getStatus();
    }


    public int RMClassify(int NodeID, int ClassID, LLValue AdditionalInfo)
    {
      fConnect.initCall("RMClassify");
      fConnect.marshall();
      fConnect.marshall("NodeID", NodeID);
      fConnect.marshall("ClassID", ClassID);
      fConnect.marshall("AdditionalInfo", AdditionalInfo);
      fConnect.execute(fConnect);
      fConnect.unMarshall();
      return fConnect.getStatus();
    }


    /// <summary>
    /// Returns one level below NodeID. To walk the tree, start from RMGetClassificationRoot and
    /// call this again for each child.
    /// </summary>
    public int RMGetClassificationChildren(int NodeID, LLValue Children)
    {
      fConnect.initCall("RMGetClassificationChildren");
      fConnect.marshall();
      fConnect.marshall("NodeID", NodeID);
      fConnect.execute(fConnect);
      Children.setValue(fConnect.unMarshall("Children"));
      fConnect.unMarshall();
      return fConnect.getStatus();
    }


    /// <summary>
    /// Takes no inputs. Root is filled from the reply and must be non-null.
    /// </summary>
    public int RMGetClassificationRoot(LLValue Root)
    {
      fConnect.initCall("RMGetClassificationRoot");
      fConnect.marshall();
      fConnect.execute(fConnect);
      Root.setValue(fConnect.unMarshall("Root"));
      fConnect.unMarshall();
      return fConnect.getStatus();
    }


    /// <summary>
    /// ClassifyInfo is filled from the reply, so the caller must pass an existing LLValue.
    /// </summary>
    public int RMGetClassifyInfo(int NodeID, LLValue ClassifyInfo)
    {
      fConnect.initCall("RMGetClassifyInfo");
      fConnect.marshall();
      fConnect.marshall("NodeID", NodeID);
      fConnect.execute(fConnect);
      ClassifyInfo.setValue(fConnect.unMarshall("ClassifyInfo"));
      fConnect.unMarshall();
      return fConnect.getStatus();
    }


    /// <summary>
    /// All seven output values have to be non-null because each one is filled from the reply.
    /// </summary>
    public int RMGetCodes(LLValue Status, LLValue Essential, LLValue Storage, LLValue RSI, LLValue HoldType, LLValue DocXRefTyp, LLValue XRefVersionCode)
    {
      fConnect.initCall("RMGetCodes");
      fConnect.marshall();
      fConnect.execute(fConnect);
      // The reply fields are looked up by these exact names. Renaming any string reads a different
      // or absent field.
      Status.setValue(fConnect.unMarshall("Status"));
      Essential.setValue(fConnect.unMarshall("Essential"));
      Storage.setValue(fConnect.unMarshall("Storage"));
      RSI.setValue(fConnect.unMarshall("RSI"));
      HoldType.setValue(fConnect.unMarshall("HoldType"));
      DocXRefTyp.setValue(fConnect.unMarshall("DocXRefTyp"));
      XRefVersionCode.setValue(fConnect.unMarshall("XRefVersionCode"));

      fConnect.unMarshall();
      return fConnect.getStatus();
    }


    public int RMGetCodes(LLValue Status, LLValue Essential, LLValue Storage, LLValue RSI, LLValue HoldType, LLValue DocXRefTyp, LLValue XRefVersionCode, LLValue Accession, LLValue VitalRecordCycle)
    {
      // This overload makes the RMGetCodes call itself and reads all nine outputs, including
      // Accession and VitalRecordCycle, from the same reply before the bare unMarshall.
      fConnect.initCall("RMGetCodes");
      fConnect.marshall();
      fConnect.execute(fConnect);
      Status.setValue(fConnect.unMarshall("Status"));
      Essential.setValue(fConnect.unMarshall("Essential"));
      Storage.setValue(fConnect.unMarshall("Storage"));
      RSI.setValue(fConnect.unMarshall("RSI"));
      HoldType.setValue(fConnect.unMarshall("HoldType"));
      DocXRefTyp.setValue(fConnect.unMarshall("DocXRefTyp"));
      XRefVersionCode.setValue(fConnect.unMarshall("XRefVersionCode"));
      Accession.setValue(fConnect.unMarshall("Accession"));
      VitalRecordCycle.setValue(fConnect.unMarshall("VitalRecordCycle"));
      // The single bare unMarshall for this reply runs here.
      fConnect.unMarshall();
      return fConnect.getStatus();
    }


    /// <summary>
    /// Both ParentNodeID and SubType are sent as ints. CreateInfo is filled from the reply.
    /// </summary>
    public int RMGetCreateInfo(int ParentNodeID, int SubType, LLValue CreateInfo)
    {
      fConnect.initCall("RMGetCreateInfo");
      fConnect.marshall();
      fConnect.marshall("ParentNodeID", ParentNodeID);
      fConnect.marshall("SubType", SubType);
      fConnect.execute(fConnect);
      CreateInfo.setValue(fConnect.unMarshall("CreateInfo"));
      fConnect.unMarshall();
      return fConnect.getStatus();
    }


    /// <summary>
    /// bActive is sent as an LLValue, not as a bool, so the caller builds it in whatever form the
    /// server expects.
    /// </summary>
    public int RMGetHolds(LLValue bActive, LLValue allHolds)
    {
      fConnect.initCall("RMGetHolds");
      fConnect.marshall();
      fConnect.marshall("bActive", bActive);
      fConnect.execute(fConnect);
      allHolds.setValue(fConnect.unMarshall("allHolds"));
      fConnect.unMarshall();
      return fConnect.getStatus();
    }


    /// <summary>
    /// The reply's ManagedTypes field is copied into the caller's LLValue.
    /// </summary>
    public int RMGetManagedTypes(LLValue ManagedTypes)
    {
      fConnect.initCall("RMGetManagedTypes");
      fConnect.marshall();
      fConnect.execute(fConnect);
      ManagedTypes.setValue(fConnect.unMarshall("ManagedTypes"));
      fConnect.unMarshall();
      return fConnect.getStatus();
    }


    /// <summary>
    /// NodeIDs and Properties are both inputs. Only PropertyValues is filled from the reply.
    /// </summary>
    public int RMGetRMProperties(LLValue NodeIDs, LLValue Properties, LLValue PropertyValues)
    {
      fConnect.initCall("RMGetRMProperties");
      fConnect.marshall();
      fConnect.marshall("NodeIDs", NodeIDs);
      fConnect.marshall("Properties", Properties);
      fConnect.execute(fConnect);
      PropertyValues.setValue(fConnect.unMarshall("PropertyValues"));
      fConnect.unMarshall();
      return fConnect.getStatus();
    }


    /// <summary>
    /// RSI is sent as a string under the name RSI, alongside the int NodeID.
    /// </summary>
    public int RMGetRSIDetails(int NodeID, string RSI, LLValue Details)
    {
      fConnect.initCall("RMGetRSIDetails");
      fConnect.marshall();
      fConnect.marshall("NodeID", NodeID);
      fConnect.marshall("RSI", RSI);
      fConnect.execute(fConnect);
      Details.setValue(fConnect.unMarshall("Details"));
      fConnect.unMarshall();
      return fConnect.getStatus();
    }


    /// <summary>
    /// Acts on a single node. RMRemoveOfficial undoes it, and RMBatchMarkOfficial covers a list.
    /// </summary>
    public int RMMarkOfficial(int NodeID)
    {
      fConnect.initCall("RMMarkOfficial");
      fConnect.marshall();
      fConnect.marshall("NodeID", NodeID);
      fConnect.execute(fConnect);
      fConnect.unMarshall();
      return fConnect.getStatus();
    }


    /// <summary>
    /// Removes only the classifications named in ClassID_list from this node.
    /// </summary>
    public int RMRemoveClassification(int NodeID, LLValue ClassID_list)
    {
      fConnect.initCall("RMRemoveClassification");
      fConnect.marshall();
      fConnect.marshall("NodeID", NodeID);
      fConnect.marshall("ClassID_list", ClassID_list);
      fConnect.execute(fConnect);
      fConnect.unMarshall();
      return fConnect.getStatus();
    }


    /// <summary>
    /// The single-node counterpart of RMBatchRemoveHold.
    /// </summary>
    public int RMRemoveHold(int NodeID, int HoldID)
    {
      fConnect.initCall("RMRemoveHold");
      fConnect.marshall();
      fConnect.marshall("NodeID", NodeID);
      fConnect.marshall("HoldID", HoldID);
      fConnect.execute(fConnect);
      fConnect.unMarshall();
      return fConnect.getStatus();
    }


    /// <summary>
    /// Takes the same single NodeID argument as RMMarkOfficial.
    /// </summary>
    public int RMRemoveOfficial(int NodeID)
    {
      fConnect.initCall("RMRemoveOfficial");
      fConnect.marshall();
      fConnect.marshall("NodeID", NodeID);
      fConnect.execute(fConnect);
      fConnect.unMarshall();
      return fConnect.getStatus();
    }


    /// <summary>
    /// The parameter RMSettings shares the method's name. Inside the body the simple name
    /// RMSettings resolves to the parameter, so setValue below writes into the caller's LLValue.
    /// </summary>
    public int RMSettings(LLValue moreInfo, LLValue RMSettings)
    {
      fConnect.initCall("RMSettings");
      fConnect.marshall();
      fConnect.marshall("moreInfo", moreInfo);
      fConnect.execute(fConnect);
      RMSettings.setValue(fConnect.unMarshall("RMSettings"));
      fConnect.unMarshall();
      return fConnect.getStatus();
    }


    /// <summary>
    /// Fills allHolds for one node. RMGetHolds fills a value of the same name but filters by
    /// bActive instead of by node.
    /// </summary>
    public int RMShowAllHolds(int NodeID, LLValue allHolds)
    {
      fConnect.initCall("RMShowAllHolds");
      fConnect.marshall();
      fConnect.marshall("NodeID", NodeID);
      fConnect.execute(fConnect);
      allHolds.setValue(fConnect.unMarshall("allHolds"));
      fConnect.unMarshall();
      return fConnect.getStatus();
    }


    /// <summary>
    /// Single-node form of RMBatchUpdate. No result value is read back.
    /// </summary>
    public int RMUpdateDetails(int NodeID, LLValue RecDetailsInfo)
    {
      fConnect.initCall("RMUpdateDetails");
      fConnect.marshall();
      fConnect.marshall("NodeID", NodeID);
      fConnect.marshall("RecDetailsInfo", RecDetailsInfo);
      fConnect.execute(fConnect);
      fConnect.unMarshall();
      return fConnect.getStatus();
    }


    /// <summary>
    /// FuncList is the input and AssignedFunctions the output. AssignedFunctions must be non-null.
    /// </summary>
    public int RMUserFunctionalAccess(LLValue FuncList, LLValue AssignedFunctions)
    {
      fConnect.initCall("RMUserFunctionalAccess");
      fConnect.marshall();
      fConnect.marshall("FuncList", FuncList);
      fConnect.execute(fConnect);
      AssignedFunctions.setValue(fConnect.unMarshall("AssignedFunctions"));
      fConnect.unMarshall();
      return fConnect.getStatus();
    }


    /// <summary>
    /// bAdd is sent as an int flag together with the cross-reference type code and the comment
    /// text.
    /// </summary>
    public int RMXReference(int NodeID, int xNodeID, string DocXRefTyp, string xComments, int bAdd)
    {
      fConnect.initCall("RMXReference");
      fConnect.marshall();
      fConnect.marshall("NodeID", NodeID);
      fConnect.marshall("xNodeID", xNodeID);
      fConnect.marshall("DocXRefTyp", DocXRefTyp);
      fConnect.marshall("xComments", xComments);
      fConnect.marshall("bAdd", bAdd);
      fConnect.execute(fConnect);
      fConnect.unMarshall();
      return fConnect.getStatus();
    }

    /// <summary>
    /// Completes the set with CreateRMObject and DeleteRMObject. ObjectType takes the RM_
    /// object-type codes, for example RM_STATUS sends 13.
    /// </summary>
    public int UpdateRMObject(int ObjectType, LLValue AdditionalInfo)
    {
      fConnect.initCall("UpdateRMObject");
      fConnect.marshall();
      fConnect.marshall("ObjectType", ObjectType);
      fConnect.marshall("AdditionalInfo", AdditionalInfo);
      fConnect.execute(fConnect);
      fConnect.unMarshall();
      return fConnect.getStatus();
    }
  }
}
