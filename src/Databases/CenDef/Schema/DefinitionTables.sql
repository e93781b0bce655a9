CREATE TABLE [dbo].[tblDtsFields] (
    [nID] [int] NOT NULL,
    [tTableName] [nvarchar] (255) NULL,
    [nTableDSType] [int] NULL,
    [tName] [nvarchar] (255) NULL,
    [nDataViewID] [int] NULL,
    [nDataType] [int] NULL,
    [nDataSize] [int] NULL,
    [tCaption] [nvarchar] (255) NULL,
    [fChoiceOrder] [bit] NULL,
    [fRequired] [bit] NULL,
    [tFieldValuesTable] [nvarchar] (255) NULL,
    [nValueTableDSType] [int] NULL,
    [fEnabled] [bit] NULL,
    [fKeepHistory] [bit] NULL,
    [fCanQueryBy] [bit] NULL,
    [fEditable] [bit] NULL,
    [fVisible] [bit] NULL,
    [nRelatedField] [int] NULL,
    [tLabelCaption] [nvarchar] (255) NULL,
    [tAliasSourceTable] [nvarchar] (255) NULL,
    [tBoundControlName] [nvarchar] (255) NULL,
    [nDestinationTabID] [int] NULL,
    [tWhere] [nvarchar] (max) NULL,
    [fIncludeInDefaultReports] [bit] NULL,
    [nRelationshipType] [int] NULL,
    [nContainerType] [int] NULL,
    [nControlType] [int] NULL,
    [tValueTableIDFld] [nvarchar] (255) NULL,
    [tValueTableNameFld] [nvarchar] (255) NULL,
    [tOrigCaption] [nvarchar] (255) NULL,
    CONSTRAINT [PK_tblDtsFields] PRIMARY KEY CLUSTERED ([nID] ASC)
);

CREATE TABLE [dbo].[tblDtsFieldValueTables] (
    [nID] [int] NOT NULL,
    [tSourceTableName] [nvarchar] (255) NOT NULL,
    [nDSType] [int] NOT NULL,
    [tName] [nvarchar] (255) NULL,
    [tCaption] [nvarchar] (255) NULL,
    [fChoiceOrder] [bit] NULL,
    [fEditable] [bit] NULL,
    [fFilterContext] [bit] NULL,
    [nFilterProject] [int] NULL,
    [nType] [int] NULL,
    [nLayout] [int] NULL,
    [tDependentTable] [nvarchar] (255) NULL
);

CREATE TABLE [dbo].[tblNextID] (
    [tName] [nvarchar] (255) NOT NULL,
    [nID] [int] NOT NULL
);

CREATE TABLE [dbo].[tblNextObjectID] (
    [nNewQueryID] [int] NOT NULL
);
