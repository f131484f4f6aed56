using System;
using System.Diagnostics;
using System.ComponentModel;
using System.CodeDom.Compiler;
using System.Data.SqlClient;

namespace Drararel.RahavardNovin.Tools.CleanUpDb
{
    [DebuggerNonUserCodeAttribute()]
    [GeneratedCodeAttribute("XinqClassGenerator", "1.0.1.0")]
    internal class Queries
    {
        static Query _cleanUp_Query = new Query(@"PRINT 'Start Time:'+ (CONVERT( VARCHAR(24), GETDATE(), 121))
DECLARE @DB nvarchar(max)
DECLARE @LOG nvarchar(max)
SET @DB =  (SELECT
(size*8)/1024 SizeMB
FROM sys.master_files
WHERE DB_NAME(database_id) = 'RahavardNovin3' AND Name = 'RahavardNovin3_Data')
SET @log = (SELECT
(size*8)/1024 SizeMB
FROM sys.master_files
WHERE DB_NAME(database_id) = 'RahavardNovin3' AND Name = 'RahavardNovin3_Log')
PRINT 'RahavardNovin3_Data  ' + 'Size : ' + @DB
PRINT 'RahavardNovin3_Log  ' + 'Size : ' + @LOG
PRINT 'Start Shrink 1 :'+ (CONVERT( VARCHAR(24), GETDATE(), 121))
DBCC SHRINKDATABASE (RAHAVARDNOVIN3,10);
GO
PRINT 'Start Drop BidAskDetails:'+ (CONVERT( VARCHAR(24), GETDATE(), 121))
IF  EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[BidAskDetails]') AND type in (N'U'))
DROP TABLE [dbo].[BidAskDetails]
GO
SET ANSI_NULLS ON
GO
SET QUOTED_IDENTIFIER ON
GO
CREATE TABLE [dbo].[BidAskDetails](
[ID] [int] NOT NULL,
[InstrumentID] [int] NOT NULL,
[DateTimeEn] [datetime] NOT NULL,
[OrderRank] [int] NOT NULL,
[AskOrderCount] [int] NOT NULL,
[AskShareCount] [bigint] NOT NULL,
[AskPrice] [int] NOT NULL,
[BidOrderCount] [int] NOT NULL,
[BidShareCount] [bigint] NOT NULL,
[BidPrice] [int] NOT NULL,
CONSTRAINT [PK_BidAskDetails] PRIMARY KEY CLUSTERED
(
[ID] ASC
)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
) ON [PRIMARY]
GO
PRINT 'Start Shrink 2:'+ (CONVERT( VARCHAR(24), GETDATE(), 121))
DBCC SHRINKDATABASE (RAHAVARDNOVIN3,10);
GO
PRINT 'Start Delete IndexValue:'+ (CONVERT( VARCHAR(24), GETDATE(), 121))
DELETE  FROM IndexIntradayValue WHERE DateTimeEn < (SELECT MAX(DateTimeEn) - 100 FROM IndexValue)
GO
PRINT 'Start Delete IndexTradeSummary:'+ (CONVERT( VARCHAR(24), GETDATE(), 121))
DELETE FROM IndexIntradayTradeSummary WHERE DateTimeEn < (SELECT MAX(DateTimeEn) - 100 FROM IndexTradeSummary)
GO
PRINT 'Start Delete ProductPrice:'+ (CONVERT( VARCHAR(24), GETDATE(), 121))
DELETE  FROM ProductIntradayPrice WHERE DateTimeEn < (SELECT MAX(DateEn) - 100 FROM ProductPrice)
GO
PRINT 'Start Shrink 3:'+ (CONVERT( VARCHAR(24), GETDATE(), 121))
DBCC SHRINKDATABASE (RAHAVARDNOVIN3,10);
GO
PRINT 'Start Delete IntradayTrade:'+ (CONVERT( VARCHAR(24), GETDATE(), 121))
BEGIN TRANSACTION
SET QUOTED_IDENTIFIER ON
SET ARITHABORT ON
SET NUMERIC_ROUNDABORT OFF
SET CONCAT_NULL_YIELDS_NULL ON
SET ANSI_NULLS ON
SET ANSI_PADDING ON
SET ANSI_WARNINGS ON
COMMIT
BEGIN TRANSACTION
GO
CREATE TABLE dbo.Tmp_IntradayTrade
(
ID int NOT NULL,
TradeID int NOT NULL,
DateTime varchar(19) NULL,
DateTimeEn datetime NOT NULL,
OpenPrice int NULL,
HighPrice int NULL,
LowPrice int NULL,
ClosePrice int NOT NULL,
RealClosePrice int NULL,
AveragePrice int NULL,
BuyerCount int NULL,
TradeCount int NULL,
ShareCount bigint NULL,
Volume bigint NULL
)  ON [PRIMARY]
GO
ALTER TABLE dbo.Tmp_IntradayTrade SET (LOCK_ESCALATION = TABLE)
GO
EXEC('
DECLARE @MINID int
SET @MINID = (SELECT ISNULL(MAX(ID),0) FROM IntradayTrade WHERE Datetimeen < (SELECT MAX(Datetimeen) - 100 FROM TRADE))
SELECT @MiNID
INSERT INTO dbo.Tmp_IntradayTrade (ID, TradeID, DateTime, DateTimeEn, OpenPrice, HighPrice, LowPrice, ClosePrice, RealClosePrice, AveragePrice, BuyerCount, TradeCount, ShareCount,Volume)
SELECT ID, TradeID, DateTime, DateTimeEn, OpenPrice, HighPrice, LowPrice, ClosePrice, RealClosePrice, AveragePrice, BuyerCount, TradeCount, ShareCount, Volume FROM dbo.IntradayTrade WITH (HOLDLOCK TABLOCKX) WHERE ID > @MINID')
GO
DROP TABLE dbo.IntradayTrade
GO
EXECUTE sp_rename N'dbo.Tmp_IntradayTrade', N'IntradayTrade', 'OBJECT'
GO
ALTER TABLE dbo.IntradayTrade ADD CONSTRAINT
PK_IntradayTrade PRIMARY KEY CLUSTERED
(
ID
) WITH( STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
GO
CREATE NONCLUSTERED INDEX IX_IntradayTrade_DateTimeEn ON dbo.IntradayTrade
(
DateTimeEn
) WITH( STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
GO
CREATE NONCLUSTERED INDEX IX_IntradayTrade_TradeID ON dbo.IntradayTrade
(
TradeID
) WITH( STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
GO
CREATE NONCLUSTERED INDEX IX_IntradayTrade_TradeID_DateTime ON dbo.IntradayTrade
(
TradeID,
DateTimeEn
) WITH( STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
GO
COMMIT
PRINT 'Start Shrink 4:'+ (CONVERT( VARCHAR(24), GETDATE(), 121))
DBCC SHRINKDATABASE (RAHAVARDNOVIN3,10);
GO
DECLARE @DB1 nvarchar(max)
DECLARE @LOG1 nvarchar(max)
SET @DB1 =  (SELECT
(size*8)/1024 SizeMB
FROM sys.master_files
WHERE DB_NAME(database_id) = 'RahavardNovin3' AND Name = 'RahavardNovin3_Data')
SET @log1 = (SELECT
(size*8)/1024 SizeMB
FROM sys.master_files
WHERE DB_NAME(database_id) = 'RahavardNovin3' AND Name = 'RahavardNovin3_Log')
PRINT 'RahavardNovin3_Data  ' + 'Size : ' + @DB1
PRINT 'RahavardNovin3_Log  ' + 'Size : ' + @LOG1
PRINT 'End Time:'+ (CONVERT( VARCHAR(24), GETDATE(), 121))
");
        internal static Query CleanUp_Query { get { return _cleanUp_Query; } }

        [EditorBrowsable(EditorBrowsableState.Never)]
        internal class Query
        {
            string _text;
            public Query(string text)
            {
                _text = text;
            }
            public string Text { get { return _text; } }
        }
    }
}
