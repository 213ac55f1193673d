using System;
using System.Data.Common;
using System.Text;
using syrinex.orm.dbinterface;

/// <summary>
/// Runs its queries against the user table on the caller's connection and transaction, so the
/// caller decides when changes commit.
/// </summary>
internal class ItemStore
{
    private DBInterface m_dbInterface;
    public ItemStore(DBInterface dbInterface)
    {
        m_dbInterface = dbInterface;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void DeleteAll(DBConn conn, DBTxn txn)
    {
        using (DBCmd cmd = m_dbInterface.MakeDBCmd("DELETE FROM user"))
        {
            //configure the db command object
            cmd.SetConnection(conn);
            cmd.SetTransaction(txn);

            //execute the query
            cmd.ExecuteNonQuery();
        };
    }

    //This method updates an item, or inserts it if it isn't there yet
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Upsert(DBConn conn, DBTxn txn, ValueBag user)
    {
        bool rows = false;

        // The update runs first and a zero row count leads to the insert. Both run in the same
        // transaction, so the caller's commit or rollback covers them together.
        using (DBCmd cmd = m_dbInterface.MakeDBCmd("UPDATE user SET user_password = @user_password, user_password_salt = @user_password_salt, user_password_algorithm = @user_password_algorithm WHERE user_key = @user_key"))
        {
            //configure the db command object
            cmd.SetConnection(conn);
            cmd.SetTransaction(txn);

            //add parameters
            cmd.AddStringParam("@user_password", user.Label);
            cmd.AddLongParam("@user_password_salt", user.Value);
            cmd.AddStringParam("@user_password_algorithm", user.Tag);
            cmd.AddLongParam("@user_key", user.Flags);

            //execute the query
            int count = cmd.ExecuteNonQuery();
            // ExecuteNonQuery returns the number of affected rows, so any nonzero value means an
            // existing row was changed.
            if (count != 0)
                rows = true;
        }

        //if nothing was updated, insert the item
        if (rows == false)
        {
            using (DBCmd cmd = m_dbInterface.MakeDBCmd("INSERT INTO user (user_password, user_password_salt, user_password_algorithm, user_key) " + 
                                                                      "VALUES (@user_password, @user_password_salt, @user_password_algorithm, @user_key)"))
            {
                //configure the db command object
                cmd.SetConnection(conn);
                cmd.SetTransaction(txn);

                //add parameters
                cmd.AddStringParam("@user_password", user.Label);
                cmd.AddLongParam("@user_password_salt", user.Value);
                cmd.AddStringParam("@user_password_algorithm", user.Tag);
                cmd.AddLongParam("@user_key", user.Flags);

                //execute the query
                cmd.ExecuteNonQuery();
            }
        }
    }

    //this method gets an item via its kind
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public ValueBag GetItem (DBConn conn, DBTxn txn, ChangeKind kind)
    {
        using (DBCmd cmd = m_dbInterface.MakeDBCmd("SELECT * FROM user WHERE user_key = @user_key"))
        {
            //configure the db command object
            cmd.SetConnection(conn);
            cmd.SetTransaction(txn);
            // The enum is cast to int and then bound as a long, so the stored key is the enum's
            // numeric value.
            cmd.AddLongParam("@user_key", (int)kind);

            //execute the query
            using (DbDataReader rdr = cmd.ExecuteReader())
            {
                // Only the first matching row is read, and any further rows with the same key are
                // ignored.
                if (rdr.Read())
                {
                    ValueBag myUser = new ValueBag();
                    // Columns are read by position from SELECT *: 0 flags, 1 label, 2 value, 3
                    // tag. Changing the table's column order changes what lands in each field.
                    myUser.Flags = rdr.GetInt32(0);
                    myUser.Label = rdr.GetString(1);
                    myUser.Value = rdr.GetInt64(2);
                    myUser.Tag = rdr.GetString(3);  
                    return myUser;
                }
            }
        }
        // Returns null when no row matches the key.
        return null;
    }

    //this method deletes an item via its kind
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void DeleteItem(DBConn conn, DBTxn txn, ChangeKind kind)
    {
        using (DBCmd cmd = m_dbInterface.MakeDBCmd(""))
        {
            //configure the db command object
            cmd.SetConnection(conn);
            cmd.SetTransaction(txn);
            cmd.AddLongParam("", (int)kind);

            //execute the query
            cmd.ExecuteNonQuery();
        }
    }
}
