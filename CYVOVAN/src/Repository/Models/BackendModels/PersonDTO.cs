/*
 * Stored as a SQLite row keyed by Id, holding a person's identification, name, birth date, contact
 * and profile details. It has no behaviour of its own.
 */
using System;
using Torretec.Interfaces;
using SQLite;

namespace Repository.Models.BackendModels
{
   public class PersonDTO : ISyncTable, IGuidPrimaryKey
   {
      public PersonDTO()
      {
      }
      /// <summary>
      /// The Guid primary key satisfies IGuidPrimaryKey and identifies the SQLite row.
      /// </summary>
      [PrimaryKey]
      public Guid Id { get; set; }
      public Guid IdentificationTypeId { get; set; }
      public string IdentificationNo { get; set; }
      public string FirstName { get; set; }
      public string LastName { get; set; }
      public DateTime? Dob { get; set; }
      public Guid? ContactDetailTypeId { get; set; }
      public string ContactNumber { get; set; }
      public string Email { get; set; }
      /// <summary>
      /// Race and gender are nullable byte codes whose meanings are not defined here.
      /// </summary>
      public byte? Race { get; set; }
      public byte? Gender { get; set; }
      public string Occupation { get; set; }
      public string Photo { get; set; }
      public string ProfilePicSrc { get; set; }
      public bool ServerCreated { get; set; }
   }
}
