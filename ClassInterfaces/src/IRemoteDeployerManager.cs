/*
 * Defines a session-based WCF service contract for storing and querying project and solution data
 * keyed by Guids. Clients open the session with Initialize and close it with Terminate. The other
 * operations exchange ProjectInfoData and EnterpriseSolutionData records and return replies to the
 * caller.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ComponentModel;

namespace ClassInterfaces
{
    [ServiceContract(SessionMode = SessionMode.Required)]
    public interface IRemoteDeployerManager
    {
        /// <summary>
        /// One-way, so the client gets no reply or fault back; it may start the session.
        /// </summary>
        [OperationContract(IsInitiating = true, IsTerminating = false, IsOneWay = true)]
        void Initialize();

        /// <summary>
        /// Cannot be the first call on a session; after it completes the session closes and accepts
        /// no further calls.
        /// </summary>
        [OperationContract(IsOneWay = true, IsInitiating = false, IsTerminating = true)]
        void Terminate();

        [OperationContract]
        void UpdateProjectDataDeployer(ProjectInfoData projectData);

        [OperationContract]
        void UpdateProjectDataDPMT(ProjectInfoData projectData, Guid solutionID);
        
        [OperationContract]
        ProjectInfoData GetProjectInfoData(Guid projectId);

        [OperationContract]
        List<ProjectInfoData> GetChanges(Guid solutionId);

        [OperationContract]
        EnterpriseSolutionData GetSolutionChanges(Guid solutionId);

        [OperationContract]
        List<EnterpriseSolutionData> GetAllSolutions();

        [OperationContract]
        void AddProjectInfo(ProjectInfoData projData, Guid solutionId);

        [OperationContract]
        void RemoveProjectInfo(Guid projectId, Guid solutionId);

        [OperationContract]
        EnterpriseSolutionData GetSolutionData(Guid solutionId);

        /// <summary>
        /// Returns a BindingList, which raises list-change notifications for data-bound controls.
        /// </summary>
        [OperationContract]
        BindingList<ProjectInfoData> GetAllProjectsDataForSolution(Guid solutionId);

        [OperationContract]
        bool ContainsProject(Guid projectId);

        [OperationContract]
        bool ContainsSolution(Guid solutionId);

        [OperationContract]
        void AddSolution(EnterpriseSolutionData solutionData);

        [OperationContract]
        void UpdateSolution(EnterpriseSolutionData solutionData);

        [OperationContract]
        void RenameSolution(Guid solutionID, string newName);

        [OperationContract]
        void RemoveSolution(Guid guid);

    }

}
