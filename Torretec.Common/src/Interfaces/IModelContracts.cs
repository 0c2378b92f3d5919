using System;
using System.Collections;

namespace Torretec.Interfaces
{
    /// <summary>
    /// A form-builder answer value of a metadata item.
    /// </summary>
    public interface ITorretecMetadataItemValue
    {
        Boolean? BitValue { get; set; }
        String StringValue { get; set; }
        Guid? GuidValue { get; set; }
        int? IntegerValue { get; set; }
        Double? FloatValue { get; set; }
        DateTime? DateValue { get; set; }
        Guid? FileCabinetId { get; set; }
        int? Instance { get; set; }
        ITorretecFileCabinet FileCabinet { get; set; }
    }

    /// <summary>
    /// A stored file record.
    /// </summary>
    public interface ITorretecFileCabinet
    {
        Guid Id { get; set; }
        String FileName { get; set; }
        ITorretecFileCabinetDocument FileCabinetDocument { get; set; }
    }

    /// <summary>
    /// The content of a stored file.
    /// </summary>
    public interface ITorretecFileCabinetDocument
    {
        String Data { get; set; }
        string FilePath { get; set; }
    }

    /// <summary>
    /// A debug request the user sends to support.
    /// </summary>
    public interface IUserDebugRequest
    {
        Guid UserId { get; set; }
        int ProjectId { get; set; }
        string DeviceId { get; set; }
    }

    /// <summary>
    /// A record owned by a user.
    /// </summary>
    public interface IUserId
    {
        Guid UserId { get; set; }
    }

    /// <summary>
    /// A record that belongs to a practice.
    /// </summary>
    public interface IPracticeId
    {
        Guid? PracticeId { get; set; }
    }

    /// <summary>
    /// A record that can be chosen as the selected patient.
    /// </summary>
    public interface ISelectablePatient
    {
        Guid Id { get; set; }
    }

    /// <summary>
    /// A record whose date may not lie too far in the past.
    /// </summary>
    public interface IPersonWithPastDate
    {
        DateTime Datestamp { get; set; }
    }

    /// <summary>
    /// One section of an accordion view.
    /// </summary>
    public interface IAccordianItem
    {
        string ProjectName { get; set; }
        IList ContentList { get; set; }
    }

    /// <summary>
    /// A repository exposing the retried database calls.
    /// </summary>
    public interface IRepository
    {
        IRetrySQLiteAsyncConnection Database { get; }
    }
}
