using System;

namespace Quadalin.Attributes
{
    /// <summary>
    /// AllowMultiple lets one type carry several authors; Inherited is not set, so the default
    /// applies.
    /// </summary>
    [AttributeUsage(
        AttributeTargets.Class | AttributeTargets.Struct |
        AttributeTargets.Enum | AttributeTargets.Interface,
        AllowMultiple = true)]
    public sealed class AuthorAttribute : Attribute
    {//this class can now be used in QuadaLin
        //readinly variable can only be set in the constructor  not inside other methods in the class
        private readonly string _name;  //names are the same to make it look like hte class variable
        //optional versions
        private double _version;
        /// <summary>
        /// Name is required; a null name is stored as given and prints as an empty value.
        /// </summary>
        public AuthorAttribute(string name)//name of the programmer that wrote hte code
        {
            _name = name;
            //version is optional
            _version = 0.0;
        }//end AuthorAttribute for now
        //method to show values in hte class
        public override string ToString()  //pulling up the string by overriding it on the System class
        {

            // A Version of exactly 0.0 prints as "not specified", so an explicit version of zero
            // cannot be told apart from an unset one.
            return string.Format(
                    "Author: {0}   Version: {1}",  //creating a fucntion in the class that returns the author name adn version
                    _name,
                //logic if no _version number is specified
                (_version != 0.0 ? _version.ToString() : "not specified"));

        }//end toString method
        //properties
        public string Name
        {
            get { return _name; }
        }//end of Name property
        public double Version
        {
            get { return _version; }
            // The setter lets Version be given as a named argument when the attribute is applied;
            // without it, Version stays 0.0.
            set { _version = value; }//has a get and set foor the developers to specify the version  in the class
        }//end of Version Property
    }// end of TheAuthor
       // "Attach" an attribute to a type
    //we need multiple instances of bugs   AllowMultiple = true
    [AttributeUsage(
        AttributeTargets.Class | AttributeTargets.Struct |
        AttributeTargets.Enum | AttributeTargets.Constructor
        | AttributeTargets.Method | AttributeTargets.Property |
        AttributeTargets.Field | AttributeTargets.Interface,
        AllowMultiple = true)]
    public sealed class BugFixAttribute : Attribute
    {// now we want to attach attribute to a type or all the types on this
        //making a constructor for bugs
        //make read only  with properties
        //optional comments  is not read only but still a property
        //way to ovveride the tostring methond
        // same as Author attribute from slides

        private readonly int _bugID;
        private readonly string _name;
        private readonly string _date;
        private string _comment;

        /// <summary>
        /// Positional arguments are required when the attribute is applied; Comment is optional and
        /// can only be given as a named argument, such as Comment = "...".
        /// </summary>
        public BugFixAttribute(int bugID, string programmerName, string date)
        {
            _bugID = bugID;
            _name = programmerName;
            // The date is kept as a plain string, so its format is never checked.
            _date = date;
            _comment = null;
        }//constructor

        public override string ToString()
        {
            // A null, empty or whitespace-only comment prints as "none"; otherwise the comment is
            // printed untrimmed.
            return string.Format(
                        "Bug ID: {0}   Programmer Name: {1}   Date: {2}   Additional Comments: {3}", _bugID, _name, _date,
                        (_comment != null && (!_comment.Trim().Equals("")) ? _comment : "none"));
        }


        public int BugID
        {
            get { return _bugID; } //get return the value of bugID 
        }//end of bugID
        public string ProgrammerName
        {
            get { return _name; }
        }//end of ProgrammerName

        public string Date
        { get { return _date; } }

        public string Comment
        {
            get { return _comment; }
            set { _comment = value; }
        }

    }// end of BugFix
    
}
